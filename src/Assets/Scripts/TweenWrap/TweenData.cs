/*
 * Configures and plays one DOTween tween on a Unity object. CreateAndPlay resolves the target
 * object, directly or through MarkerRegistry, and finds the component that the effect's category
 * needs. It saves that component's current value once, optionally applies an initial value, then
 * builds, configures, tags with a fresh id and plays the Tweener. MultiTool is the one dispatch
 * point where each effect's tween is created and, for most effects, its value is read, saved,
 * restored or initialized. Stop and Complete act only while the stored Id still matches the
 * Tweener's id, and Rewind puts back the value saved before the first tween until ForgetSavedValue
 * clears it.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.TweenWrap
{
	/// <summary>
	/// Only one of Float, Vector2, Vector3 or Color is used per tween, chosen by TweenEffect: fades
	/// and one-axis scroll positions read Float, transform moves, rotations and scale read Vector3,
	/// anchor, pivot and two-axis scroll positions read Vector2, and color effects read Color.
	/// </summary>
	[global::System.Serializable]
	public class TweenData
	{
		// === Serialized fields ===

		[HideInInspector] public string Name;

		/// <summary>
		/// When UseMarkedObject is set, MarkedObject is looked up in MarkerRegistry on every
		/// FindGameObject call and GameObject is ignored; otherwise GameObject is used as is.
		/// </summary>
		[Tooltip("if TRUE the MarkedObject name will be used to find gameobject.")]
		public bool UseMarkedObject = false;
		public string MarkedObject;
		public GameObject GameObject;
		/// <summary>
		/// Object resolved by the last FindGameObject call; FindTargetComponent reports an error
		/// when it is null.
		/// </summary>
		private GameObject _actualObject;

		/// <summary>
		/// A disabled tween is skipped by CreateAndPlay without an error and counts as zero
		/// duration in GetApproximateDuration.
		/// </summary>
		public bool Enabled = true;

		/// <summary>
		/// The top 16 bits of TweenEffect name the component category that FindTargetComponent
		/// looks for; the full value selects the case in MultiTool.
		/// </summary>
		public TweenEffects TweenEffect;

		public Ease Ease = Ease.Linear;
		/// <summary>
		/// RotateMode is passed only to the two rotate effects.
		/// </summary>
		public RotateMode RotateMode = RotateMode.Fast;

		// tween effect value (parameters), depending on tween type
		public float    Float    = 0f;
		public Vector2  Vector2  = Vector2.zero;
		public Vector3  Vector3  = Vector3.zero;
		public UnityEngine.Color Color;

		/// <summary>
		/// When set, CreateTween writes the effect's Initial* value into the target after saving
		/// the current value and before building the tween, so the target holds it when the tween
		/// is built.
		/// </summary>
		public bool     UseInitialValue = false;

		public float    InitialFloat    = 0f;
		public Vector2  InitialVector2  = Vector2.zero;
		public Vector3  InitialVector3  = Vector3.zero;
		public UnityEngine.Color InitialColor;


		// state of value storing (between tweens)
		private bool _isValueSaved = false;

		/// <summary>
		/// _isValueSaved makes the save happen once: later CreateAndPlay calls keep the first
		/// captured value until ForgetSavedValue resets the flag, so Rewind returns to the state
		/// before the first tween since the last reset.
		/// </summary>
		private float   _savedFloat = 0f;
		private Vector2 _savedVector2 = Vector2.zero;
		private Vector3 _savedVector3 = Vector3.zero;
		private UnityEngine.Color _savedColor;

		/// <summary>
		/// CreateAndPlay resolves Duration and Delay into _actualDuration and _actualDelay, which
		/// MultiTool and the delay setup use; GetApproximateDuration repeats the same fallback on
		/// its own.
		/// </summary>
		[Space(8f)]
		[Tooltip("Default Duration will be used if value <= 0")]
		public float Duration = 0f;
		private float _actualDuration;

		[Tooltip("Default Delay will be used if value <= 0")]
		public float Delay    = 0f;
		private float _actualDelay;

		/// <summary>
		/// Loops is passed to SetLoops only when non-zero; a negative value also makes
		/// GetApproximateDuration return infinity when loops are included, and makes Stop pause
		/// rather than complete when the tween is kept.
		/// </summary>
		[Tooltip("Set -1 for infinite loops.")]
		public int   Loops    = 0;
		public LoopType LoopType;

		/// <summary>
		/// Copied from the wrapper on each CreateAndPlay and used by the move, anchor and scroll
		/// effects.
		/// </summary>
		private bool _actualSnapping;

		/// <summary>
		/// isFrom turns the tween into From(isRelative), so it runs from the configured value to
		/// the current one; otherwise isRelative goes to SetRelative. Both are skipped for the
		/// TextMeshPro effect.
		/// </summary>
		[Space(8f)]
		public bool isFrom;
		public bool isRelative;
		public bool isSpeedBased;

		// --- internal state, intentionally not serialized! ---

		// state of created tween
		[NonSerialized]
		public Tweener Tweener = null;
		/// <summary>
		/// Id is the value this instance gave the Tweener through SetId; IsTweenAlive compares it
		/// with Tweener.id, so a Tweener whose id no longer matches is treated as gone. Zero means
		/// no tween is held.
		/// </summary>
		[NonSerialized]
		public uint Id = 0u;		// DOTween's Tween.id

		// target components
		private Transform _target_Transform;
		/// <summary>
		/// Component references cached by FindTargetComponent; only the one matching the current
		/// effect's category is set, and the rest are cleared on each full lookup.
		/// </summary>
		private SpriteRenderer _target_SpriteRenderer;
		private RectTransform _target_RectTransform;
		private ScrollRect _target_ScrollRect;
		private CanvasGroup _target_CanvasGroup;
		private Graphic _target_Graphic;
		private TMP_Text _target_TextMeshPro;


		// returns GameObject that contains tweened glements
		public GameObject FindGameObject()
		{
			// Overwrites _actualObject on each call; a missing marker leaves it null, which
			// FindTargetComponent then reports.
			if( UseMarkedObject )
			{
				var marker = MarkerRegistry.GetMarker( MarkedObject );
				_actualObject = marker != null ? marker.GameObject : null;
			}
			else
				_actualObject = GameObject;

			return _actualObject;
		}


		// NOTE: if checkExistingOnly is TRUE, it checks if target component of 
		// the given type has already been found and cached, and skips all 
		// creation and type checking, serving the purpose of target component
		// validation by anyone who has previously found and cached it.
		private bool FindTargetComponent( bool checkExistingOnly = false )
		{
			// A full lookup first clears every cached reference, so a component from a previous
			// effect or object cannot be reused.
			if( !checkExistingOnly )
			{
				// cleanup last tween's references
				_target_Transform = null;
				_target_SpriteRenderer = null;
				_target_RectTransform = null;
				_target_ScrollRect = null;
				_target_CanvasGroup = null;
				_target_Graphic = null;
				_target_TextMeshPro = null;
			}

			// A null object is reported through DOTweenWrapper.Error, whose result is returned,
			// even in checkExistingOnly mode.
			if( _actualObject == null )
				return DOTweenWrapper.Error(
						( UseMarkedObject?
							"Unable to find MarkedObject \"" + this.MarkedObject + "\"" : "GameObject not specified" )
						+ " for tween: " + this.Name );

			// Why? Because the whole of Transform class functionality comprises of it's tween effect modes.
			// No need to check for particular tween mode, nor doing the user the disservice of making fine
			// partitining of effect modes into sets or groups.
			var tc = ( TweenComponents )( ( uint )TweenEffect & 0xFFFF0000u );

			// Masking keeps the top 16 bits of TweenEffect, so every effect sharing a category,
			// such as the Transform moves, rotations and scale, resolves to one component lookup;
			// an unknown category goes to default and is reported.
			switch( tc )
			{
			case TweenComponents.Transform:
				// Every GameObject has a Transform, so no GetComponent is needed here.
				if( !checkExistingOnly ) _target_Transform = _actualObject.transform;
				if( _target_Transform == null ) goto fail;
				break;
			case TweenComponents.SpriteRenderer:
				if( !checkExistingOnly ) _target_SpriteRenderer = _actualObject.GetComponent<SpriteRenderer>();
				if( _target_SpriteRenderer == null ) goto fail;
				break;
			case TweenComponents.UI_Rect:
				if( !checkExistingOnly ) _target_RectTransform = _actualObject.GetComponent<RectTransform>();
				if( _target_RectTransform == null ) goto fail;
				break;
			case TweenComponents.UI_Scroll:
				if( !checkExistingOnly ) _target_ScrollRect = _actualObject.GetComponent<ScrollRect>();
				if( _target_ScrollRect == null ) goto fail;
				break;
			case TweenComponents.UI_CanvasGroup:
				if( !checkExistingOnly ) _target_CanvasGroup = _actualObject.GetComponent<CanvasGroup>();
				if( _target_CanvasGroup == null ) goto fail;
				break;
			case TweenComponents.UI_Graphic:
				if( !checkExistingOnly ) _target_Graphic = _actualObject.GetComponent<Graphic>();
				if( _target_Graphic == null ) goto fail;
				break;
			case TweenComponents.TextMeshPro:
				if( !checkExistingOnly ) _target_TextMeshPro = _actualObject.GetComponent<TMP_Text>();
				if( _target_TextMeshPro == null ) goto fail;
				break;

			default:
				return DOTweenWrapper.Error( "Unsupported tween component: " + tc + ", tween: " + this.Name );
			}

			return true;	// success!

		// In checkExistingOnly mode a missing cached component returns false with no error; a full
		// lookup reports an error instead.
		fail:	// Helper...
			return checkExistingOnly ? false : DOTweenWrapper.Error( "Target component not found for tween: " + this.Name );
		}



		/// <summary>
		/// GetCurrentValue and GetValueForInit copy the live value into the effect's target or
		/// Initial* field; SaveCurrentValue and RestoreSavedValue move it to and from the _saved*
		/// fields; SetInitialValue writes the Initial* field into the target.
		/// </summary>
		private enum Tools { CreateTween, GetCurrentValue, SaveCurrentValue, RestoreSavedValue, GetValueForInit, SetInitialValue }


		// All-in-One place where all tweens are created and managed.
		private void MultiTool( Tools tool, bool findGameObject = true )
		{
			// The recursive calls from CreateTween pass false here because the object and
			// component were just resolved.
			if( findGameObject )
				FindGameObject();

			// tools that work on more than one effect (init, save, restore)


			if( tool == Tools.CreateTween )
			{
				if( !FindTargetComponent() ) return;

				// Saving comes before SetInitialValue, so the saved value is the target's own
				// state rather than the initial value, and that is what Rewind restores.
				MultiTool( Tools.SaveCurrentValue, false );

				if( UseInitialValue )
					MultiTool( Tools.SetInitialValue, false );
			}
			else if( tool == Tools.GetCurrentValue || tool == Tools.GetValueForInit )
			{
				if( !FindTargetComponent() )
					return;
			}
			else if( tool == Tools.SaveCurrentValue )
			{
				// SaveCurrentValue does no component lookup of its own and relies on the caller
				// having cached the component, as the CreateTween path does.
				if( _isValueSaved ) return;
				_isValueSaved = true;
			}
			else if( tool == Tools.RestoreSavedValue )
			{
				// Without a saved value there is nothing to restore, so the target is left
				// untouched.
				if( !_isValueSaved ) return;

				// need to find component because RestoreSavedValue might be called upon disabled tween, in which case CreateTween op never happens,
				// resulting in null component references. At the same time, all components are not null if Restore happens after regular tweening
				if( !FindTargetComponent( true ) ) return;
			}


			// Effects without a case here, and tools an effect does not handle, do nothing; for
			// CreateTween that leaves Tweener null, which CreateAndPlay reports.
			var effect = this.TweenEffect;
			switch( effect )
			{

			//
			// Supported Tween Effects
			//

			case TweenEffects.SpriteRenderer_Color:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_SpriteRenderer.DOColor( Color, _actualDuration ); }
				else if( tool == Tools.GetCurrentValue )
				{ Color = _target_SpriteRenderer.color; }
				else if( tool == Tools.GetValueForInit )
				{ InitialColor = _target_SpriteRenderer.color; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedColor = _target_SpriteRenderer.color; }
				else if( tool == Tools.SetInitialValue )
				{ _target_SpriteRenderer.color = InitialColor; }
				else if( tool == Tools.RestoreSavedValue )
				{ _target_SpriteRenderer.color = _savedColor; }
				break;

			case TweenEffects.SpriteRenderer_Fade:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_SpriteRenderer.DOFade( Float, _actualDuration ); }
				else if( tool == Tools.GetCurrentValue )
				{ Float = _target_SpriteRenderer.color.a; }
				else if( tool == Tools.GetValueForInit )
				{ InitialFloat = _target_SpriteRenderer.color.a; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedFloat = _target_SpriteRenderer.color.a; }
				else if( tool == Tools.RestoreSavedValue || tool == Tools.SetInitialValue )
				{
					// Fade restore and init change only alpha, keeping the sprite's current RGB.
					var c = _target_SpriteRenderer.color;
					c.a = ( tool == Tools.SetInitialValue? InitialFloat : _savedFloat );
					_target_SpriteRenderer.color = c;
				}
				break;

			//---

			case TweenEffects.UI_Graphic_Color:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_Graphic.DOColor( Color, _actualDuration ); }
				else if( tool == Tools.GetCurrentValue )
				{ Color = _target_Graphic.color; }
				else if( tool == Tools.GetValueForInit )
				{ InitialColor = _target_Graphic.color; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedColor = _target_Graphic.color; }
				else if( tool == Tools.SetInitialValue )
				{ _target_Graphic.color = InitialColor; }
				else if( tool == Tools.RestoreSavedValue )
				{ _target_Graphic.color = _savedColor; }
				break;

			case TweenEffects.UI_Graphic_Fade:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_Graphic.DOFade( Float, _actualDuration ); }
				else if( tool == Tools.GetCurrentValue )
				{ Float = _target_Graphic.color.a; }
				else if( tool == Tools.GetValueForInit )
				{ InitialFloat = _target_Graphic.color.a; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedFloat = _target_Graphic.color.a; }
				else if( tool == Tools.RestoreSavedValue || tool == Tools.SetInitialValue )
				{
					// Same alpha-only write as the sprite fade, keeping the Graphic's RGB.
					var c = _target_Graphic.color;
					c.a = ( tool == Tools.SetInitialValue? InitialFloat : _savedFloat );
					_target_Graphic.color = c;
				}
				break;

			//---

			case TweenEffects.Transform_LocalMove:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_Transform.DOLocalMove( Vector3, _actualDuration, _actualSnapping ); }
				else if( tool == Tools.GetCurrentValue )
				{ Vector3 = _target_Transform.localPosition; }
				else if( tool == Tools.GetValueForInit )
				{ InitialVector3 = _target_Transform.localPosition; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedVector3 = _target_Transform.localPosition; }
				else if( tool == Tools.SetInitialValue )
				{ _target_Transform.localPosition = InitialVector3; }
				else if( tool == Tools.RestoreSavedValue )
				{ _target_Transform.localPosition = _savedVector3; }
				break;

			// Save, restore and init go through localEulerAngles; RotateMode affects only the
			// tween's path.
			case TweenEffects.Transform_LocalRotate:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_Transform.DOLocalRotate( Vector3, _actualDuration, RotateMode ); }
				else if( tool == Tools.GetCurrentValue )
				{ Vector3 = _target_Transform.localEulerAngles; }
				else if( tool == Tools.GetValueForInit )
				{ InitialVector3 = _target_Transform.localEulerAngles; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedVector3 = _target_Transform.localEulerAngles; }
				else if( tool == Tools.SetInitialValue )
				{ _target_Transform.localEulerAngles = InitialVector3; }
				else if( tool == Tools.RestoreSavedValue )
				{ _target_Transform.localEulerAngles = _savedVector3; }
				break;

			case TweenEffects.Transform_Move:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_Transform.DOMove( Vector3, _actualDuration, _actualSnapping ); }
				else if( tool == Tools.GetCurrentValue )
				{ Vector3 = _target_Transform.position; }
				else if( tool == Tools.GetValueForInit )
				{ InitialVector3 = _target_Transform.position; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedVector3 = _target_Transform.position; }
				else if( tool == Tools.SetInitialValue )
				{ _target_Transform.position = InitialVector3; }
				else if( tool == Tools.RestoreSavedValue )
				{ _target_Transform.position = _savedVector3; }
				break;

			case TweenEffects.Transform_Rotate:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_Transform.DORotate( Vector3, _actualDuration, RotateMode ); }
				else if( tool == Tools.GetCurrentValue )
				{ Vector3 = _target_Transform.eulerAngles; }
				else if( tool == Tools.GetValueForInit )
				{ InitialVector3 = _target_Transform.eulerAngles; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedVector3 = _target_Transform.eulerAngles; }
				else if( tool == Tools.SetInitialValue )
				{ _target_Transform.eulerAngles = InitialVector3; }
				else if( tool == Tools.RestoreSavedValue )
				{ _target_Transform.eulerAngles = _savedVector3; }
				break;

			case TweenEffects.Transform_Scale:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_Transform.DOScale( Vector3, _actualDuration ); }
				else if( tool == Tools.GetCurrentValue )
				{ Vector3 = _target_Transform.localScale; }
				else if( tool == Tools.GetValueForInit )
				{ InitialVector3 = _target_Transform.localScale; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedVector3 = _target_Transform.localScale; }
				else if( tool == Tools.SetInitialValue )
				{ _target_Transform.localScale = InitialVector3; }
				else if( tool == Tools.RestoreSavedValue )
				{ _target_Transform.localScale = _savedVector3; }
				break;

			//---

			case TweenEffects.UI_CanvasGroup_Fade:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_CanvasGroup.DOFade( Float, _actualDuration ); }
				else if( tool == Tools.GetCurrentValue )
				{ Float = _target_CanvasGroup.alpha; }
				else if( tool == Tools.GetValueForInit )
				{ InitialFloat = _target_CanvasGroup.alpha; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedFloat = _target_CanvasGroup.alpha; }
				else if( tool == Tools.SetInitialValue )
				{ _target_CanvasGroup.alpha = InitialFloat; }
				else if( tool == Tools.RestoreSavedValue )
				{ _target_CanvasGroup.alpha = _savedFloat; }
				break;

			case TweenEffects.UI_Rect_AnchorPos:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_RectTransform.DOAnchorPos( Vector2, _actualDuration, _actualSnapping ); }
				else if( tool == Tools.GetCurrentValue )
				{ Vector2 = _target_RectTransform.anchoredPosition; }
				else if( tool == Tools.GetValueForInit )
				{ InitialVector2 = _target_RectTransform.anchoredPosition; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedVector2 = _target_RectTransform.anchoredPosition; }
				else if( tool == Tools.SetInitialValue )
				{ _target_RectTransform.anchoredPosition = InitialVector2; }
				else if( tool == Tools.RestoreSavedValue )
				{ _target_RectTransform.anchoredPosition = _savedVector2; }
				break;

			case TweenEffects.UI_Rect_Pivot:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_RectTransform.DOPivot( Vector2, _actualDuration ); }
				else if( tool == Tools.GetCurrentValue )
				{ Vector2 = _target_RectTransform.pivot; }
				else if( tool == Tools.GetValueForInit )
				{ InitialVector2 = _target_RectTransform.pivot; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedVector2 = _target_RectTransform.pivot; }
				else if( tool == Tools.SetInitialValue )
				{ _target_RectTransform.pivot = InitialVector2; }
				else if( tool == Tools.RestoreSavedValue )
				{ _target_RectTransform.pivot = _savedVector2; }
				break;

			case TweenEffects.UI_Scroll_HorizNormPos:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_ScrollRect.DOHorizontalNormalizedPos( Float, _actualDuration, _actualSnapping ); }
				else if( tool == Tools.GetCurrentValue )
				{ Float = _target_ScrollRect.horizontalNormalizedPosition; }
				else if( tool == Tools.GetValueForInit )
				{ InitialFloat = _target_ScrollRect.horizontalNormalizedPosition; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedFloat = _target_ScrollRect.horizontalNormalizedPosition; }
				else if( tool == Tools.SetInitialValue )
				{ _target_ScrollRect.horizontalNormalizedPosition = InitialFloat; }
				else if( tool == Tools.RestoreSavedValue )
				{ _target_ScrollRect.horizontalNormalizedPosition = _savedFloat; }
				break;

			case TweenEffects.UI_Scroll_NormalizedPos:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_ScrollRect.DONormalizedPos( Vector2, _actualDuration, _actualSnapping ); }
				else if( tool == Tools.GetCurrentValue )
				{ Vector2 = _target_ScrollRect.normalizedPosition; }
				else if( tool == Tools.GetValueForInit )
				{ InitialVector2 = _target_ScrollRect.normalizedPosition; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedVector2 = _target_ScrollRect.normalizedPosition; }
				else if( tool == Tools.SetInitialValue )
				{ _target_ScrollRect.normalizedPosition = InitialVector2; }
				else if( tool == Tools.RestoreSavedValue )
				{ _target_ScrollRect.normalizedPosition = _savedVector2; }
				break;

			case TweenEffects.UI_Scroll_VertNormPos:
				if( tool == Tools.CreateTween )
				{ Tweener = _target_ScrollRect.DOVerticalNormalizedPos( Float, _actualDuration, _actualSnapping ); }
				else if( tool == Tools.GetCurrentValue )
				{ Float = _target_ScrollRect.verticalNormalizedPosition; }
				else if( tool == Tools.GetValueForInit )
				{ InitialFloat = _target_ScrollRect.verticalNormalizedPosition; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedFloat = _target_ScrollRect.verticalNormalizedPosition; }
				else if( tool == Tools.SetInitialValue )
				{ _target_ScrollRect.verticalNormalizedPosition = InitialFloat; }
				else if( tool == Tools.RestoreSavedValue )
				{ _target_ScrollRect.verticalNormalizedPosition = _savedFloat; }
				break;

				//---

			case TweenEffects.TextMeshPro_MaxCharacters:

				// This effect handles only CreateTween, GetCurrentValue, SaveCurrentValue and
				// RestoreSavedValue, so UseInitialValue has no effect on it.
				if( tool == Tools.CreateTween )
				{ 
					// The visible count is reset to 0 so the text reveals from nothing, and
					// DOTween.To steps it as an int up to text.Length taken at creation; a
					// 12-character text over 2 seconds with linear ease shows about 6 characters
					// after 1 second.
					_target_TextMeshPro.maxVisibleCharacters = 0;
					Tweener = DOTween.To(() => _target_TextMeshPro.maxVisibleCharacters,
						xx => _target_TextMeshPro.maxVisibleCharacters = xx, _target_TextMeshPro.text.Length, _actualDuration );
				}
				else if( tool == Tools.GetCurrentValue )   
				{ Float = _target_TextMeshPro.maxVisibleCharacters; }
				else if( tool == Tools.SaveCurrentValue )
				{ _savedFloat = 99999f; }
				else if( tool == Tools.RestoreSavedValue )
				{ _target_TextMeshPro.maxVisibleCharacters = (int)_savedFloat; }
				break;

			}	// switch
		}


		/// <summary>
		/// A tween is alive only while Tweener exists, has an id, and that id equals the Id this
		/// instance assigned; killing through Stop clears both, so a killed tween reads as not
		/// alive.
		/// </summary>
		public bool IsTweenAlive()
		{
			return Tweener != null && Tweener.id != null && ( uint )Tweener.id == Id;
		}



		public bool CreateAndPlay( DOTweenWrapper w, bool dontKill )
		{
			if( !Enabled )
				return false;

			if( TweenEffect == TweenEffects.None )
				return DOTweenWrapper.Error( "Tween effect not specified for tween: " + this.Name );


			// A tween still alive from a previous call is rewound to the saved value and killed
			// before the new one is built.
			if( IsTweenAlive() )
			{
				Rewind();	// Rewind must be before Stop
				Stop();
			}
			// Cleared even when the old tween was not alive, so a failed MultiTool below leaves
			// Tweener null and triggers the error.
			Tweener	= null;
			Id		= 0u;		// NOTE: if not set to '0', 'Rewind' called just above may restore previously saved value, even if it was cleared!


			// Example: Duration 0 with a wrapper DefaultDuration of 0.5 gives 0.5; Duration 1.2
			// gives 1.2.
			_actualDuration	= ( Duration > 0 )? Duration : w.DefaultDuration;
			_actualDelay	= ( Delay    > 0 )? Delay    : w.DefaultDelay;
			_actualSnapping	= w.Snapping;


			// Resolves the object and component, saves and optionally initializes the value, then
			// sets Tweener.
			MultiTool( Tools.CreateTween, true );
			// A failed component lookup has already reported its own error; this adds one naming
			// the tween.
			if( Tweener == null )
				return DOTweenWrapper.Error( "Failed to create tween: " + this.Name );

			// apply generic values
			if( TweenEffect != TweenEffects.TextMeshPro_MaxCharacters )
			{
				if( isFrom )
					Tweener.From( isRelative );
				else
					Tweener.SetRelative( isRelative );
			}

			// With both Delay and DefaultDelay at or below zero, no delay is set and the tween
			// starts at once.
			if( _actualDelay > 0 )
				Tweener.SetDelay( _actualDelay );

			if( Loops != 0 )
				Tweener.SetLoops( Loops, LoopType );

			Tweener.SetEase( Ease );
			Tweener.SetSpeedBased( isSpeedBased );
			Tweener.SetUpdate( w.UpdateType, w.Independent );
			// dontKill forces AutoKill off, so the Tweener is kept after it completes; otherwise
			// the wrapper's setting applies.
			Tweener.SetAutoKill( dontKill?
				false : w.AutoKill
				);

			// GetApproximateDuration divides by the same TimeScale when it estimates a tween that
			// is not playing.
			Tweener.timeScale = w.TimeScale;

			// The fresh id is stored both here and on the Tweener; IsTweenAlive depends on the two
			// matching.
			Id = DOTweenWrapper.CreateId();
			Tweener.SetId( Id );

			Tweener.Play(); // IMPORTANT
			return true;
		}


		// if 'includeLoops' is TRUE
		// returns Math.Infinity for tweens with Loop Count < 0 (Infinite Loops)
		public float GetApproximateDuration( DOTweenWrapper w, bool includeLoops )
		{
			// A playing tween is estimated as the delay plus DOTween's own Duration, not scaled by
			// TimeScale; otherwise the settings are used. Example: Duration 0 with DefaultDuration
			// 0.5, Delay 0.2, Loops 3, includeLoops true and TimeScale 2 gives (0.2 + 0.5 * 3) / 2
			// = 0.85 seconds.
			if( !Enabled || TweenEffect == TweenEffects.None )
				return 0f;

			float durTotal;
			float delay = ( Delay > 0 )? Delay : w.DefaultDelay;

			if( IsTweenAlive() && Tweener.IsPlaying() )
				durTotal = delay + Tweener.Duration( includeLoops );
			else
			{
				// Infinite loops give infinity only when loops are included; speed-based tweens
				// then return a fixed 0.1, as their length cannot be found from the settings.
				if( includeLoops && Loops < 0 )
					return Mathf.Infinity;

				// Some tween (like speed-based) can last arbitrarily long...
				if( isSpeedBased )
					return 0.1f;


				// "The (linear animation) duration will be considered per loop cycle"
				// ( http://dotween.demigiant.com/documentation.php?
				//       file=DOTween#examplesSettingTweens )
				float loops = ( !includeLoops || Loops <= 1 )? 1 : Loops;

				// Loops of 0 or 1, or includeLoops false, count as one cycle, and the delay is
				// added once rather than per loop.
				durTotal = ( Duration > 0 )? Duration : w.DefaultDuration;

				// Only in this case 'loops' has effect
				durTotal = ( delay + durTotal * loops ) / w.TimeScale;
			}

			return durTotal;
		}



		public void Complete()
		{
			// Complete on a tween that is not alive does nothing.
			if( IsTweenAlive() )
				Tweener.Complete();
		}


		// NOTE: if 'ignoreInfiniteLoops' is true, functions as if
		//       tweener is completed
		public bool IsComplete( bool ignoreInfiniteLoops )
		{
			// No live tween counts as complete, including one never created or already killed;
			// with ignoreInfiniteLoops and negative Loops, one finished cycle is enough.
			if( IsTweenAlive() )
			{
				if( ignoreInfiniteLoops && Loops < 0 )
					return Tweener.CompletedLoops() >= 1;

				// NOTE: Even if loops are infinite - if last loop was complete,
				//       Tween.IsComplete will return true.
				return Tweener.IsComplete();
			}

			return true;
		}


		/// <summary>
		/// With dontKill the Tweener and Id are kept, so the tween stays alive; complete is
		/// honoured only for finite loops, otherwise it pauses. Without dontKill the tween is
		/// killed by id, completing first when complete is true, and both references are cleared.
		/// </summary>
		public void Stop( bool complete = false, bool dontKill = false )
		{
			if( IsTweenAlive() )
			{
				if( dontKill )
				{
					// NOTE: tweeners with infinite loops never complain
					if( complete && Loops >= 0 )
						Tweener.Complete();
					else
						Tweener.Pause();
				}
				else
				{
					// NOTE: not Kill(id) alone, in case that gameObject with id on it was
					//       destroyed before we had chance to kill it manually! Otherwise
					//       unity will show a warning because of unknown object id
					DOTween.Kill( Tweener.id, complete );

					Tweener = null;
					Id = 0u;
				}
			}
		}



		public void Rewind()
		{
			// Pausing without killing keeps the same tween alive while stopping it from writing
			// over the restored value on later updates.
			if( IsTweenAlive() )
				Stop( false, true ); // <- AutoKill= false!

			// The restore runs even when no tween is alive, using only already cached components.
			MultiTool( Tools.RestoreSavedValue, true );
			// NOTE: BE SURE TO KEEP DATA FOR 'RESTORE SAVED VALUE'!!
		}


		/// <summary>
		/// After this, the next CreateAndPlay captures the target's value at that moment as the new
		/// baseline for Rewind; until then RestoreSavedValue does nothing.
		/// </summary>
		public void ForgetSavedValue()
		{
			_isValueSaved = false;
		}


	}   // TweenData
}
