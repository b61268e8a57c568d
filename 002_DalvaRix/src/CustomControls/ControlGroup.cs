/*
 * Labels that the indexed check box, combo box and radio button classes carry in their Group
 * property.
 */
using System.Windows.Forms;

namespace DalvaRix.CustomControls
{
    public enum ControlGroup
    {
        Local_Protocol = 0,
        Remote_Protocol = 1,
        WLAN_Protocol = 2,
        HostKey = 3,
        DH = 4,
        Cipher = 5,
        SSL = 6,
        MAC = 7,
        LC_Protocol = 8,
        LANCAPI = 9
    }
}
