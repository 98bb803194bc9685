/*
 * A back button that adds nothing to UIButton beyond an empty constructor.
 */
using UserInterface.Components;

namespace UserInterface
{
    #region btnBack

    public class btnBack : UIButton
    {
        public btnBack()
        {
        }
    }

    #endregion
}
