/*
 * A message filter whose PreFilterMessage always returns false, so every message reaches its
 * control.
 */
using System.Windows.Forms;

namespace K3CloudAssistant.Common.Common
{
internal class MouseMoveMessageFilter : IMessageFilter
    {
        #region IMessageFilter Members

        public bool PreFilterMessage(ref Message m)
        {
            return false;
        }

        #endregion
    }
}
