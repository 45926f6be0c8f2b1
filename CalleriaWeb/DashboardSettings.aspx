<%@ Page Language="C#" MasterPageFile="~/dashboard.Master" AutoEventWireup="true" Inherits="DashboardSettings" %>
<asp:Content ID="Content1" ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <h3>Dashboard Settings</h3>
</asp:Content>
