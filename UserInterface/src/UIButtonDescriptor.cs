/*
 * Holds the data for one UI button: an identifier, an optional label identifier, a touch callback
 * and a colour that defaults to green.
 */
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface
{
    public class UIButtonDescriptor
    {
        public enum ColorType { RED, GREEN }

        public string ID;
        public string LabelID = null;
        /// <summary>
        /// Internal, so only this assembly can read or replace the handler.
        /// </summary>
        internal TouchEventHandler Callback;

        public ColorType colorType = ColorType.GREEN;

        /// <summary>
        /// Leaves colorType at its default, GREEN.
        /// </summary>
        public UIButtonDescriptor(string ID, string LabelID, TouchEventHandler Callback)
        {
            this.ID = ID;
            this.LabelID = LabelID;
            this.Callback = Callback;

        }
        public UIButtonDescriptor(string ID, string LabelID, TouchEventHandler Callback, ColorType colorType)
        {
            this.ID = ID;
            this.LabelID = LabelID;
            this.Callback = Callback;
            this.colorType = colorType;
        }

    }
}
