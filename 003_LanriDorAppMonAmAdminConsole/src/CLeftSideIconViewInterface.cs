/*
 * Declares two callback signatures, one carrying a caption and a value and one with no arguments,
 * plus an interface exposing a read-only IconUID string.
 */
using System;
using System.Windows.Forms;
using LanriDor.AppMon.Entities;

namespace LanriDor.AppMon.AmAdminConsole
{
    #region SelectedDataEvnetHandler Delegate
    public delegate void SelectedDataEditEventHandler(string Caption, string Value);
    #endregion
    #region DeleteButtonEventHandler Delegate
    public delegate void DeleteButtonEventHandler();
    #endregion
    #region interface IMonIconNodeUID
    public interface IMonIconNodeUID
    {
        string IconUID { get; }
    }
    #endregion
}
