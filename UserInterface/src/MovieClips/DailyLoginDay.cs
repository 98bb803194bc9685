/*
 * Fills daily-login reward cells. Init picks the completed or normal frame, writes the localized
 * day label, parses the reward name and shows the reward in the icon, then sets the amount text.
 * It returns the cell for chaining. DailyLoginDay and DailyLoginEnd share this setup, and
 * DailyLoginLuggage builds a nine-slice background from its bg clip when it is constructed.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Rewards;
using UserInterface.Components;

namespace UserInterface.MovieClips
{
    public class TextDailyLoginDay : UITextField,
                                     IFastAccess
    {
    }

    public class DailyLoginDayBase : MovieClip,
                                     IFastAccess
    {
        public UITextField       textDay;
        public Textfield         textAmount;
        public MovieClip         icon;

        public DailyLoginDayBase Init(bool completed, int day, string rewardName, int amount = 0)
        {
            this.GotoAndStop(completed ? "completed" : "normal");

            this.textDay.Label = Root.Instance.Localization.FormatString("UI.DailyLoginDay", day);
            var reward = Root.GetGlobalComponent<RewardFacade>().Parse(rewardName);
            FlashTools.ShowReward(reward, this.icon, reward is Game.DataTables.CharacterData ? 12f : 1.4f, false);
            // Completed days and amounts of one or less show no count; for example, an amount of 1
            // or the default 0 clears the text. A character icon is then lowered to the amount
            // field's bottom minus half the icon height.
            if (completed || amount <= 1)
            {
                this.textAmount.HtmlText = string.Empty;
                if (reward is Game.DataTables.CharacterData)
                    this.icon.Y = this.textAmount.GetBounds(this).Bottom - this.icon.Height / 2;
            }
            else
            {
                // Gold shows the plain localized number, for example 500. Any other reward uses
                // the multiply format string and centred alignment.
                if (rewardName == "Gold")
                {
                    this.textAmount.HtmlText = Root.Instance.Localization.FormatNumber(amount);
                }
                else
                {
                    this.textAmount.HtmlText = Root.Instance.Localization.FormatString("common.MultiplyAmount", amount.ToString());
                    this.textAmount.Align    = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
                }
            }

            // The stop script on the completed frame halts the timeline when it reaches that
            // frame.
            this.AddFrameScript("completed", MovieClip.StopScript);
            return this;
        }
    }

    public class DailyLoginDay : DailyLoginDayBase,
                                 IFastAccess
    {
    }

    public class DailyLoginEnd : DailyLoginDayBase,
                                 IFastAccess
    {
    }

    public class DailyLoginLuggage : MovieClip,
                                     IFastAccess
    {
        public Textfield textDesc;
        public MovieClip bg;

        public DailyLoginLuggage()
        {
            FlashTools.CreateNineSliceBg(this.bg, UserInterface.Components.NineSliceBgTemplates.DailyLoginLuggage);
        }
    }
}
