/*
 * Shows one purchasable item as a card with a name, an amount, a price on a buy button and
 * optional promo values. When a promo is given, the new value is shown and the old one is kept
 * beside it with a line sized to the old text's width. Callers fill the card through SetName,
 * SetPrice and SetAmount, and any of these can be called again. Calling SetPrice or SetAmount
 * again with no promo clears the old value and hides the line.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Aspects;

namespace UserInterface.MovieClips
{
    [BindComponent]
    public class IAPCard : MovieClip
    {
        public MovieClip PromoLineAmount;
        public MovieClip PromoLinePrice;
        public btnIAP btnBuy;
        public Textfield textName;
        public Textfield textAmount;
        public Textfield textAmountOld;
        public Textfield textPriceOld;


        public IAPCard()
        {
            // The constructor blanks the old values and hides both promo lines, so a card that
            // never gets a promo shows neither.
            this.AddedToStage += IAPCard_AddedToStage;

            textAmountOld.Text = textPriceOld.Text = string.Empty;
            PromoLinePrice.Visible = PromoLineAmount.Visible = false;
        }

        /// <summary>
        /// The handler removes itself, so re-adding the card to the stage does not attach a second
        /// tap handler to the button.
        /// </summary>
        private void IAPCard_AddedToStage(object sender, System.EventArgs e)
        {
            this.AddedToStage -= IAPCard_AddedToStage;

            if (btnBuy != null)
            {
                btnBuy.TouchTap += IAPBuy_TouchTap;
            }
        }

        private void IAPBuy_TouchTap(object sender, TouchEventArgs touchEvent)
        {

        }

        public void SetName(string text)
        {
            // The card's display Name and the visible label take the same string.
            Name = textName.Text = text;
        }

        public void SetPrice(string text, string promo = null)
        {
            // With no promo the button shows the normal price. With a promo the button shows the
            // promo price and the normal price moves to textPriceOld.
            if (promo == null)
            {
                btnBuy.Label = text;
                textPriceOld.Text = string.Empty;
                PromoLinePrice.Visible = false;
            }
            else 
            {
                btnBuy.Label = promo;
                textPriceOld.Text = text;
                // The line is 10 wider than the old price text, while the amount line in SetAmount
                // matches its text width exactly.
                PromoLinePrice.Width = textPriceOld.TextWidth + 10;
                PromoLinePrice.Visible = true;
            }
        }

        public void SetAmount(string text, string promo = null)
        {
            if (promo == null)
            {
                textAmount.Text = text;
                textAmountOld.Text = string.Empty;
                PromoLineAmount.Visible = false;
            }
            else  
            {
                textAmount.Text = promo;
                textAmountOld.Text = text;
                PromoLineAmount.Width = textAmountOld.TextWidth;
                PromoLineAmount.Visible = true;
            }
        }
    }
}
