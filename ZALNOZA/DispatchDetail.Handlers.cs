/*
 * Handles taps and quantity edits on the dispatch detail page: closing hides two panels, typing a
 * quantity recomputes the amount from the rate, leaving the quantity field checks it against moq,
 * and the home button swaps the main page.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZALNOZA
{
    public partial class DispatchDetail : ContentPage
    {
        void Close_Clicked(object sender, System.EventArgs e)
        {
            senddet.IsVisible = false;
            rebookdet.IsVisible = false;
        }
        /// <summary>
        /// Blank or unparsable text leaves q or m at zero, so the amount shows 0.00; 3 with rate
        /// 12.5 shows "= ₹ 37.50".
        /// </summary>
        void Qty_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            float q = 0;
            float m = 0;
          
            if (!string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                float.TryParse(e.NewTextValue, out q);
            }
            if (!string.IsNullOrWhiteSpace(rate.Text))
            {
                float.TryParse(rate.Text, out m);
            }
            float amount = q * m;
            amt.Text = "= ₹ " + amount.ToString("0.00");
        }
        void Qty_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            float mq = 0;
            float.TryParse(moq.Text, out mq);

            float q = 0;
            if (!string.IsNullOrWhiteSpace(qty.Text))
            {
                float.TryParse(qty.Text, out q);
            }

            // A zero or unparsable moq skips the check; 7 with moq 5 leaves remainder 2, so the
            // alert shows and focus returns.
            if (mq != 0 && (q % mq) != 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("Enter Quantity in Multiple of " + mq);
                ((Entry)sender).Focus();
            }
        }
       
        void Home_Clicked(object sender, System.EventArgs e)
        {
            // isTap ignores a repeat tap while the page is being replaced.
            if (isTap)
                return;
            isTap = true;
            Application.Current.MainPage = new Dashboard();
            isTap = false;
        }
    }
}
