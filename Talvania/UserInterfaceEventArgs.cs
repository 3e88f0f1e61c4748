/*
 * Carries a string argument to event handlers together with, depending on the constructor used, an
 * action code, a plug-in activator or a signal database. Each constructor fills only some fields
 * and leaves the rest at their defaults, so Argument and PlugInActivator can be null and
 * ReferredAction falls back to Indefinite.
 */
namespace Talvania
{
using System;
using DDBInterface;
//-----------ARGUMENT EVENT PASSING  MECHANISM (ARGUMENT & EVENT)-----------
// Definition of the user interface's event args class.
public class UserInterfaceEventArgs : EventArgs
{
    private string m_Arg;

    /// <summary>
    /// Action identifiers are used for deployment of the menu strip and its corresponding controls.
    /// </summary>
    public enum Action{
        Indefinite,
	    DeployNodePage,
	    ShowRecoderDialog,
        RegisterCurrentMenuRoot
    };

    private Action m_Action;

    /// <summary>
    /// This public field is set only by the FlexLogicSigDB constructor; the other constructors
    /// leave it null.
    /// </summary>
    public FlexLogicSigDB SigDB;

    IPlugInUserActivator m_PlugInUserActivator;

    public UserInterfaceEventArgs()
    {
    }
    public UserInterfaceEventArgs(FlexLogicSigDB signalDB) {
        this.SigDB = signalDB;
    }


    public UserInterfaceEventArgs(string arg)
    {
	    m_Arg = arg;
	    m_Action = Action.Indefinite;
    }
    public UserInterfaceEventArgs(string arg, IPlugInUserActivator PlugInUserActivator)
    {
        m_Arg = arg;
        m_PlugInUserActivator = PlugInUserActivator;
    }
    public UserInterfaceEventArgs(string arg, string assemblyName, IPlugInUserActivator PlugInUserActivator)
    {
        m_Arg = arg;
        m_PlugInUserActivator = PlugInUserActivator;
    }
    /// <summary>
    /// ToolBoxPanel uses this constructor, pairing a tree node's nodeID with the action chosen from
    /// its nodeType.
    /// </summary>
    public UserInterfaceEventArgs(string arg, Action action)
    {
	    m_Arg = arg;
	    m_Action = action;
    }
    public string Argument
    {
	    get
	    {
		    return m_Arg;
	    }
    }
    public IPlugInUserActivator PlugInActivator
    {
        get {
            return m_PlugInUserActivator;
        }
    }
    public Action ReferredAction
    {
        get{
            return m_Action;
        }
    }
}
}
