/*
 * Declares a callback that passes a caption with a Hashtable of group values, and a contract for
 * types that hold a CCustomData, take a CAgentCustomDataDlgV2 owner, and switch checking and value
 * entry.
 */
using LanriDor.AppMon.Entities;
using System.Collections;
using System.Windows.Forms;

namespace LanriDor.AppMon.AmAdminConsole
{
    #region Custom Data Event Handler
    public delegate void CustomDataEventHandler(string Caption, Hashtable GroupValues);
    #endregion

    #region interface ICustomCaptionType
    public interface ICustomCaptionType
	{
		#region Property
		CCustomData CustomData
		{
			get; set;
		}
		#endregion
		#region Method
		void SetOwner(CAgentCustomDataDlgV2 owner);
		bool CustomChecked { get; set; }
		void SetValueEnable(bool Enable);
		#endregion
    }
    #endregion
}
