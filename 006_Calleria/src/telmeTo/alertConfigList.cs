/*
 * Defines fixed integer codes for kinds of alerts, grouped by product, sales and customer events;
 * the class holds no state and only nests the enumeration.
 */
namespace telmeTo
{
    public class alertConfigList
    {
        public alertConfigList()
        {
        }

        /// <summary>
        /// Each member has an explicit number, so moving or inserting members leaves existing codes
        /// unchanged; Product_Item_Offer_Promote is 24 despite sitting among the low product codes.
        /// </summary>
        public enum alertList
        {
            Product_Item_Delete = 11,
            Product_New_Item = 12,
            Product_Item_Offer_Promote = 24,

            Sales_Item_delete = 13,
            Sales_Rate_changes = 14,
            Sales_Customer_Changes = 15,
            Sales_Bill_discount_Exceed_Minimum_Percentage = 16,
            Sales_Item_discount_Exceed_Minimum_Percentage = 17,
            Sales_Bill_Edit_Amount_Less = 18,
            Sales_Bill_Cancel = 19,
            Sales_Bill_Type_Change = 20,
            Sales_After_Billing_Zero_stock = 21,
            Sales_Bill_Save = 22,

            Customer_Payment_Recived = 23,

            Customer_Credit_Limit_Exceed = 26,
        }

    }
}
