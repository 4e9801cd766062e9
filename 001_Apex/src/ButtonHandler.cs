/*
 * Gives a UI button press feedback and an optional pulsing highlight through HOTween. A press
 * animates TweenValue from 1 to 0, which shrinks the object toward ScaleModifier and darkens the
 * child renderers; a release animates it back and then restores the materials. TweenHandler
 * applies TweenValue on every update. One _tween field holds the current animation, so each new
 * tween kills the previous one. A pulse requested before Start, or while the button is held down,
 * resumes later from Start or Reset.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;


public class ButtonHandler : MonoBehaviour
{
	private UIButton _button;
  private Vector3 _originalScale;
  private Color _originalButtonColor;
	private bool _isDown = false;
  private bool _isPulsing = false;
  private Tweener _tween;
  /// <summary>
  /// Maps each colored child renderer to the shared material captured at Start, which is the
  /// undarkened base color and the material that ResetRenderers restores.
  /// </summary>
  private Dictionary<Renderer, Material> _renderers;

  public float TweenValue { get; set; }
  
  public float DownColorModifier = .75f;
  public float PulseColorModifier = 1.25f;
  public float ScaleModifier = .9f;
  public float AnimTime = .1f;
  public bool TempDisableButtonAfterTap = true;
  public float TempDisableTime = .1f;

  public void Awake() 
  {
    _button = GetComponent<UIButton>();
    if(_button != null) _originalButtonColor = _button.Color;
    
    TempDisableButtonAfterTap = false;
  }
  
  public void Start()
  {
    TweenValue = 1;
    _renderers = new Dictionary<Renderer, Material>();
    
    foreach(Renderer r in GetComponentsInChildren<Renderer>()) 
    {
      // Renderers without _Color are skipped, because TweenHandler writes material.color.
      if(r.sharedMaterial == null || !r.sharedMaterial.HasProperty("_Color")) continue;
      _renderers.Add(r, r.sharedMaterial);
    }
    
    if(_isPulsing) {
	    _isPulsing = false;
	    PulseButton();
    }
  }
	
	public void OnEnable()
  {
		if (_button != null) _button.AddInputDelegate(OnPress);
  }
	
	public void OnDisable() 
  {
		if (_button != null) _button.RemoveInputDelegate(OnPress);
  }
	
  public void PulseButton(bool pulse = true) 
  {
	// Repeating the current state does nothing. Before Start only the flag is recorded, and Start
	// applies it later.
	if(_isPulsing == pulse) return;
	
    _isPulsing = pulse;
    if(_renderers == null) return;
    
    if(_isDown) return; 
    
    if(_tween != null) HOTween.Kill(_tween);
    
    if(pulse) 
		{
		ResetRenderers();
      // Brightens the button Color by 1.25 and back endlessly (Loops -1 with Yoyo), ignoring the
      // time scale.
      _tween = HOTween.To(_button,1,new TweenParms().Prop("Color",ShiftColor(_originalButtonColor,PulseColorModifier)).Ease(EaseType.Linear).Loops(-1,LoopType.Yoyo).UpdateType(UpdateType.TimeScaleIndependentUpdate));
    }
    else 
    {
		_tween = HOTween.To(_button,1,new TweenParms().Prop("Color",_originalButtonColor).Ease(EaseType.Linear).UpdateType(UpdateType.TimeScaleIndependentUpdate));
    }
  }
  
	private void OnPress(ref POINTER_INFO ptr) 
  {
      // Any event other than NO_CHANGE or PRESS counts as a release, and a release acts only after
      // a recorded press.
      if (ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE)
      {
          return;
      }
		else if(ptr.evt == POINTER_INFO.INPUT_EVENT.PRESS)
    {
			if(TempDisableButtonAfterTap) _button.collider.enabled = false;
			HandleDownstate();
    }
		else
    { 
			if(!_isDown) return;
	    
      HandleUpstate();  
      
      // Scheduled on every release, whether or not the collider was actually disabled.
      Invoke("UndoTempDisable",TempDisableTime);
    }
  }
  
	void UndoTempDisable()
	{
		_button.collider.enabled = true;
	}
	
  private void HandleDownstate() 
  {
    if(_tween != null) HOTween.Kill(_tween);
    
    // Captured at press time so the release animation returns to this scale.
    _originalScale = transform.localScale;
    
    ResetRenderers();
    
    _tween = HOTween.To(this,AnimTime,new TweenParms()
      .Prop("TweenValue",0f)
      .OnUpdate(TweenHandler)
      .UpdateType(UpdateType.TimeScaleIndependentUpdate));

    _isDown = true;
  }
  
  private void HandleUpstate() 
  {
    if(_tween != null) HOTween.Kill(_tween);
    
    _tween = HOTween.To(this,AnimTime,new TweenParms()
      .Prop("TweenValue",1f)
      .OnUpdate(TweenHandler)
      .OnComplete(Reset)
      .UpdateType(UpdateType.TimeScaleIndependentUpdate));

    _isDown = false;
  }
  
  void TweenHandler(TweenEvent evt)
  {
    // With ScaleModifier .9, a TweenValue of 0.5 gives 0.95 times the original scale.
    transform.localScale = Vector3.Lerp(_originalScale*ScaleModifier,_originalScale,TweenValue);
    foreach(Renderer key in _renderers.Keys) 
    {
      // Darkening starts from the stored shared color each time, so it never compounds: with a red
      // of 0.8 and .75, the red is 0.6 at TweenValue 0.
      key.material.color = Color.Lerp(ShiftColor(_renderers[key].color,DownColorModifier),_renderers[key].color,TweenValue);
    }
  }
  
  void ResetRenderers()
  {
    _button.Color = _originalButtonColor;
    // Putting back the shared material drops the per-renderer copies that writing material.color
    // created.
    foreach(Renderer key in _renderers.Keys) key.material = _renderers[key];
  }
  
  void Reset() 
  {
    ResetRenderers();
    
    if(_isPulsing) {
      _isPulsing = false;
      PulseButton();
    }
  }
  
  Color ShiftColor(Color c,float mod, bool fixedAlpha = true)
  {
    // Scales the RGB channels, and alpha too only when fixedAlpha is false: (0.8,0.4,0.2,1) times
    // 1.25 gives (1.0,0.5,0.25,1).
    return new Color(c.r*mod,c.g*mod,c.b*mod,fixedAlpha ? c.a : c.a*mod);
  }

    public void SetIsTempDisabled(bool isTempDisabled) {
	}
}
