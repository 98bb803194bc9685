using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Buttons;
using UserInterface.MovieClips;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;

namespace UserInterface.Screens {

  public class ParentInfo : ScrollableFullscreenText {
    /// <summary>
    /// Stays null until CreateLine builds a field, so OnResize skips layout until then.
    /// </summary>
    Textfield tf = null;

    public ParentInfo() : base(null) {
    }

    protected override void OnResize(object sender, System.EventArgs e) {
      base.OnResize(sender, e);
      if (tf != null) {
        // The width follows 86 percent of the viewport and the field is centred; a 1000-wide
        // viewport gives width 860 and X 70.
        tf.Width = Root.Instance.LocalViewport.Width * 0.86f;
        // The height is re-read after the width changes because word wrapping can change the
        // number of lines.
        tf.Height = tf.TextHeight;
        tf.X = (Root.Instance.LocalViewport.Width - tf.Width) / 2;
      }
    }

    protected override System.Tuple<int, Textfield> CreateLine(int id) {
      string txtToDisplay = null;
      if (id == 0) {
        // The limitation note is an empty string unless the purchase manager reports active
        // limitations, so each template gets either the note or nothing as its argument.
        var limitationText = GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.IAPManager>().CheckIfLimitationsActive() ? Root.Instance.Localization.FormatString("ParentInfo.IAPLimitation") : string.Empty;
        var captainPlanet = GameApplication.Instance.GetSystem<Ixtarex.CaptainPlanet.CaptainPlanet>();
        if (captainPlanet.IsRestrictionPresent(Ixtarex.CaptainPlanet.CaptainPlanet.CompliancyRestriction.NEEDS_IAP_DISCLAIMERS)) {
          // iOS text is the fallback for every platform other than Android and UWP.
          if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android) {
            txtToDisplay = Root.Instance.Localization.FormatString("ParentInfo.OFT_Android", limitationText);
          } else if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP) {
            txtToDisplay = Root.Instance.Localization.FormatString("ParentInfo.OFT_Windows", limitationText);
          } else {
            txtToDisplay = Root.Instance.Localization.FormatString("ParentInfo.OFT_iOS", limitationText);
          }
        } else { 
          if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.Android) {
            txtToDisplay = Root.Instance.Localization.FormatString("ParentInfo.ParentInfo_Android", limitationText);
          } else if (PlatformInfo.CurrentPlatform == PlatformInfo.PlatformType.UWP) {
            txtToDisplay = Root.Instance.Localization.FormatString("ParentInfo.ParentInfo_Windows", limitationText);
          } else {
            txtToDisplay = Root.Instance.Localization.FormatString("ParentInfo.ParentInfo_iOS", limitationText);
          }
        }
      }
      // Only id 0 produces text; any other id returns null without creating a field.
      if (txtToDisplay != null) {
        tf = new Textfield {
          Name = "line_" + id.ToString("D4"),
          Width = Root.Instance.LocalViewport.Width * 0.86f,
          FontSize = 44,
          TextColor32 = Color32.Yellow,
          Filters = new[] { new GlowFilter(Color32.Black, 4, 4, 2000f, false) },
          Align = TextFormatAlign.Center,
          VAlign = TextFormatVAlign.Middle,
          WordWrap = true,
          HtmlText = Root.Instance.Localization.FormatString(txtToDisplay),
        };
        tf.Height = tf.TextHeight;
        tf.X = (Root.Instance.LocalViewport.Width - tf.Width) / 2;
        // Inserted at child index 1 rather than appended.
        AddChildAt(tf, 1);
        return new System.Tuple<int, Textfield>(id, tf);
      } else {
        return null;
      }
    }
  }
}
