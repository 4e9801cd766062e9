// Stands in for EZGUI's controls (AutoSpriteControlBase, UIButton, UIStateToggleBtn) and their input
// (POINTER_INFO, EZInputDelegate). A control gets pointer input through OnInput, which the Player's
// `press` command calls as a touch would (PRESS, then TAP): its input delegates run, and on TAP the
// method wired to it in the inspector (scriptWithMethodToInvoke + methodToInvoke) is called.
using UnityEngine;

public struct POINTER_INFO
{
    public enum INPUT_EVENT
    {
        NO_CHANGE,
        PRESS,
        TAP,
    }

    public INPUT_EVENT evt;
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);

public class AutoSpriteControlBase : SpriteRoot
{
    /// <summary>A disabled control ignores input.</summary>
    public bool controlIsEnabled = true;

    /// <summary>The inspector wiring: the script whose method a tap calls, and the method's name.</summary>
    public MonoBehaviour scriptWithMethodToInvoke;
    public string methodToInvoke = "";

    private EZInputDelegate _inputDelegate;

    public void SetInputDelegate(EZInputDelegate del)
    {
        _inputDelegate = del;
    }

    public void AddInputDelegate(EZInputDelegate del)
    {
        _inputDelegate += del;
    }

    public void RemoveInputDelegate(EZInputDelegate del)
    {
        _inputDelegate -= del;
    }

    public virtual void OnInput(ref POINTER_INFO ptr)
    {
        if (!controlIsEnabled)
        {
            return;
        }
        if (_inputDelegate != null)
        {
            _inputDelegate(ref ptr);
        }
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && scriptWithMethodToInvoke != null && !string.IsNullOrEmpty(methodToInvoke))
        {
            if (!Messages.Send(scriptWithMethodToInvoke, methodToInvoke, null))
            {
                Debug.LogError(name + ": " + scriptWithMethodToInvoke.GetType().Name + " has no method " + methodToInvoke);
            }
        }
    }
}

public class UIButton : AutoSpriteControlBase
{
}

/// <summary>A button that shows one of several named states.</summary>
public class UIStateToggleBtn : AutoSpriteControlBase
{
    public string StateName { get; private set; }

    public void SetToggleState(string stateName)
    {
        StateName = stateName;
    }
}
