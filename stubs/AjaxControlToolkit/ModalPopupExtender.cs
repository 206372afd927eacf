// Stands in for AjaxControlToolkit, which no package registry serves here: only the
// ModalPopupExtender members Stockorder.aspx and its code use. The popup panel named by
// PopupControlID is rendered only in a response in which Show() was called.
using System;
using System.Web.UI;

namespace AjaxControlToolkit
{
    public class ModalPopupExtender : Control
    {
        private bool shown;

        public string PopupControlID { get; set; }

        public void Show()
        {
            shown = true;
            Popup().Visible = true;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Popup().Visible = shown;
        }

        private Control Popup()
        {
            return NamingContainer.FindControl(PopupControlID);
        }
    }
}
