/*
 * Handles the grid's current row: one method copies it into the header through SetrepackValue, and
 * the other chooses by TransactionId between a margin display and a status message.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GarreDor.Common;
using Calleria.Tools;

namespace TransactionsModel
{
    /// <summary>
    /// Interaction logic for ExtGrid.xaml
    /// </summary>
    public partial class ExtGrid : UserControl,INotifyPropertyChanged
    {
        private void detailtoHeader()
        {

            // The cast yields null when the row at CurrentRowIndex is not a TransactionData, and
            // that null is still passed to SetrepackValue.
            TransactionData quote_item = myGrid.Items[CurrentRowIndex] as TransactionData;
            SetrepackValue(quote_item);

        }

        private void Showmargin()
        {
            TransactionData quote_item = myGrid.Items[CurrentRowIndex] as TransactionData;
            if (quote_item == null)
                return;
            // Only transaction types 2 and 23 show a margin for the row; every other type shows or
            // clears a message.
            if (TransactionId == 2 || TransactionId == 23)
            {
                ShowMargin(quote_item, true);
            }
            else
            {
                if (TransactionId == 15 || TransactionId == 16)
                {
                // For types 15 and 16 the message is Reason followed by QtyFrmFree, which is shown
                // as the voucher number.
                ShowMessage(quote_item.Reason + "Voucher No:" + quote_item.QtyFrmFree);
            }
            else if (TransactionId == 25||TransactionId==27)
            {
                ShowMessage( "Voucher No:" + quote_item.QtyFrmFree);
            }
            else
            {
                // For types not matched above, an empty Remarks clears both the message and the
                // tooltip instead of showing a blank message.
                if (quote_item.Remarks != "")
                {
                    ShowMessage(quote_item.Remarks);
                }
                else
                {
                    HideMessage();
                    HideToolTipMesssage();
                }
            }
            }
            
        }

      
    }
}
