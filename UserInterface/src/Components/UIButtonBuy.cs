/*
 * Lays out a purchase button that shows a price label, a currency icon, an optional description
 * field and an optional old price. The constructor looks up the children under content, hides the
 * old price and stores the description field's starting bounds. SetPrice decides which parts to
 * show and positions the label and icon. SetIsoPrice is a simpler path that shows a localized
 * string centred, with the icon hidden.
 */
using Game;
using Game.Store;
using Ixtarex.Aspects;
using Ixtarex.CaptainPlanet;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.MovieClips;

namespace UserInterface.Components
{
    public class UIButtonBuy : UIButton
    {
        #region Children
        public MovieClip bg;
        public MovieClip content;
        public OldPricePromo oldAmount;
        public UITextField text;

        MovieClip icon;
        #endregion

        Rectangle originalTextBounds;

        /// <summary>
        /// Used for stating and changing button prices
        /// </summary>
        public UIButtonBuy()
        {
            text = content.GetChildByName("text") as UITextField;
            icon = content.GetChildByName("icon") as MovieClip;
            // The price label is the tf child of content, replacing the LabelSprite the base
            // constructor picked, so the Label setter writes the price there.
            LabelSprite = (content.GetChildByName("tf") as UITextField) as DisplayObject;

            if (oldAmount != null)
            {
                oldAmount.Visible = false;
            }

            if (text != null)
            {
                originalTextBounds = text.GetBounds(this);
                text.tf.Align = TextFormatAlign.Center;
                text.VAlign = TextFormatVAlign.Middle;
            }
        }

        /// <summary>
        /// Sets the price or bundle contents for this button.
        /// </summary>
        /// <param name="price">The default price.</param>
        /// <param name="oldPrice">The previous/base amount. If higher than the price, it is displayed as a promo.</param>
        public void SetPrice(Price price, long? oldPrice = null)
        {
            if (GameApplication.Instance.GetSystem<CaptainPlanet>().IsRestrictionPresent(CaptainPlanet.CompliancyRestriction.NoOldPriceDisplay))
            {
               // While this restriction is active the old price is never shown, because clearing
               // it sends the call into the branch that hides oldAmount.
               oldPrice = null;
            }

            // No price reads as a free one.
            price = price ?? new Price(Game.DataTables.CurrencyType.Invalid, 0);

            // A zero price on a button with a description shows no price at all: the icon and
            // label are hidden and the description's field is stretched from its left edge to the
            // icon's right edge.
            if ((price == null || price.Amount == 0) && text != null)
            {
                icon.Visible = LabelSprite.Visible = false;
                text.tf.Width = icon.GetBounds(this).Right - text.GetBounds(this).Left;
            }
            else
            {
                LabelSprite.Visible = true;

                // Only reached for a zero amount when there is no description field, so the label
                // shows the localized free text there.
                if (price.Amount == 0)
                {
                    Label = Root.Instance.Localization.FormatString((LocId)"UI.Free");
                }
                else
                {
                    Label = Root.Instance.Localization.FormatMoney(price.Amount.Get());
                }

                if (price.Currency == Game.DataTables.CurrencyType.Invalid)
                {
                    icon.Visible = false;
                }
                else
                {
                    icon.Visible = true;
                    // The icon frame is named after the currency, except that Gold uses the
                    // GoldFlyer frame.
                    string icon_name = price.Currency.ToString();
                    if (icon_name == "Gold")
                    {
                        icon_name = "GoldFlyer";
                    }
                    icon.GotoAndStop(icon_name);
                }

                UITextField tf = LabelSprite as UITextField;
                // Label text, a 16 unit gap and the icon together; with text width 40 and icon
                // width 20 this is 76.
                float label_width = tf.tf.TextWidth + 16 + icon.Width;

                if (text != null)
                {
                    // The icon's X is set half its width left of its current right edge, the label
                    // is placed so its text ends 16 units before the icon, and the description
                    // returns to its stored centre and width.
                    var old = icon.GetBounds(this).Right;
                    icon.X = old - (icon.Width / 2);

                    tf.X = icon.X - icon.Width / 2 - 16 - tf.tf.TextWidth + tf.Width / 2;

                    text.X = originalTextBounds.Center.X;
                    text.Width = originalTextBounds.Width;
                }
                else
                {
                    if (icon.Visible)
                    {
                        // Centres label plus icon on zero: in the example above tf.X is -38 plus
                        // half the field width, and the icon sits (40+20)/2+16 = 46 units right of
                        // tf.X.
                        tf.X = -label_width / 2 + tf.Width / 2;
                        icon.X = tf.X + (tf.tf.TextWidth + icon.Width) / 2 + 16;
                        tf.tf.Align = TextFormatAlign.Left;
                    }
                    else
                    {
                        tf.tf.Width = tf.Width + 16 + icon.Width;
                        tf.tf.X = -tf.tf.Width / 2;
                        tf.X = 0;
                        tf.tf.Align = TextFormatAlign.Center;
                    }
                }
            }
            // A null old price hides the promo, while a non-null one is shown only when it is
            // above the current amount; otherwise oldAmount keeps the visibility it already had.
            if (oldPrice == null)
            {
                if (oldAmount != null)
                {
                    oldAmount.Visible = false;
                }
            }
            else if (oldAmount != null && price.Amount < (Pint)oldPrice.Value)
            {
                oldAmount.Visible = true;
                oldAmount.Label = Root.Instance.Localization.FormatNumber(oldPrice);
            }
        }

        /// <summary>
        /// Sets the price or bundle contents for this button.
        /// </summary>
        /// <param name="price">The default price.</param>
        /// <param name="desc">The description text.</param>
        /// <param name="oldPrice">The previous/base amount.</param>
        public void SetPrice(Price price, string desc, int? oldPrice = null)
        {
            // The int? old price widens to long? for the main overload, and the description is
            // written after the price layout.
            SetPrice(price, oldPrice);
            text.Label = desc;
        }

        public void SetIsoPrice(string price, string oldPrice = null)
        {
            var btn = LabelSprite as UITextField;

            if (icon != null)
            {
                icon.Visible = false;
                btn.tf.Width = bg.Width * 0.95f;
                btn.tf.X = -btn.tf.Width / 2;
                btn.X = 0;
                btn.tf.Align = TextFormatAlign.Center;
            }

            // The price string is used as a localization id and set as HTML text, while the old
            // price is shown exactly as given.
            btn.tf.HtmlText = Root.Instance.Localization.FormatString((LocId)price);
            if (oldPrice == null)
            {
                oldAmount.Visible = false;
            }
            else
            {
                oldAmount.Visible = true;

                oldAmount.Label = oldPrice;
            }
        }
    }
}
