/*
 * Scene test driver for an AtlasAnimator unit, controlled with mouse and keyboard. Each instance
 * spawns its prefab in Awake; instances marked ThisIsTarget only stand as targets, while the
 * others gather those targets in Start and handle input in Update. Clicks move the unit, attack a
 * point or preview animations, and keys toggle animations. When idle, the unit searches for a
 * target in range at most every quarter second and attacks it; attacks revive a depleted target,
 * so the test can loop indefinitely.
 */
using System.Collections.Generic;
using UnityEngine;
using LorbeRen;

//------------------------------------------------------------------------------
public class TestAtlasAnimator : MonoBehaviour
{
	/// <summary>
	/// Targets skip all input handling and are collected by the other instances in Start.
	/// </summary>
	public bool			ThisIsTarget;
    public GameObject   Prefab;
	private AtlasAnimator Unit;

    public OwnerTypes   Owner;
	[Space( 8 )]
	public Vector2		InitialPosition		= new Vector2( 3, 3 );
	[Range( 0.1f, 30f )]
	public float		Speed				= 4.0f;
	[Range( 1f, 32f )]
	public float		AttackRadius		= 4.0f;

    [Header("Основные анимации:")]
	public string		IdleAnimation		= "IDLE";
	public string		MoveAnimation		= "MOVE";
	public string		AttackAnimation		= "ATTACK";

	[Header("Автономные анимации:")]
	public string		Autonomous1;
	public string		Autonomous2;
	public string		Autonomous3;

	/// <summary>
	/// ChargeValue is copied to the unit every frame.
	/// </summary>
	[Space( 6 )]
	[Range( 0, 1 )]
	public float		ChargeValue;

	/// <summary>
	/// The override flags make moves or attacks start from the Player or Enemy start position
	/// chosen by Owner instead of the unit's own position.
	/// </summary>
	[Space( 6 )]
	[Tooltip("Всегда использовать заданную стартовую позицию для анимации перемещения.")]
	public bool				OverrideMoveStartPosition;
	[Tooltip("Всегда использовать заданную стартовую позицию для анимации атаки.")]
	public bool				OverrideAttackStartPosition;
	[Label("For Player")]
	public Vector3			StartPositionForPlayer;
	[Label("For Enemy")]
	public Vector3			StartPositionForEnemy;
	/// <summary>
	/// Radius of a random offset applied to both the unit and its aim point when attacks start from
	/// the override position; zero turns it off.
	/// </summary>
	public float			RandomInSplashRadius;

	/// <summary>
	/// Mirrored from the unit every frame for display only.
	/// </summary>
	[Space(8)]
	[ReadOnly]	public Vector3			LogicalPosition;
	[ReadOnly]	public Vector3			TargetLogicalPosition;
	[ReadOnly]	public Vector3			RealPosition;

	private List<AtlasAnimator>	_targets			= new List<AtlasAnimator>();
	/// <summary>
	/// Health bar maximum, also restored to a target whose health has reached zero.
	/// </summary>
	private int					_initialHealth		= 1200;

	private bool				_isError;
	private float				_lastTargetSearchTime;
	private AtlasAnimator		_lastFoundTarget	= null;

	//--------------------------------------------------------------------------
	private void Awake()
	{
		// Turns pooling off for the whole AAObjectPool, so spawned objects are created fresh and
		// destroyed when returned.
		AAObjectPool.disablePooling = true;

		if( !Prefab ) {
            Debug.LogError( "Prefab not specified." );
			_isError = true;
			return;
		}

		GameObject go = Instantiate( Prefab );
		Unit = go.GetComponent<AtlasAnimator>();
		if( !Unit ) {
            Debug.LogError( "Atlas Animator not found in Prefab." );
			_isError = true;
			return;
		}

        // Initialized as Player; the Owner field is applied only in Start. On failure only the
        // AtlasAnimator component is destroyed and this script disabled, so Start and Update do
        // not run.
        if( !Unit.Initialize( OwnerTypes.Player ) ) {
            Debug.LogError( "Prefab initailization failed: " + Unit.name );
            GameObject.Destroy( Unit );
            enabled = false;
            return;
		}
	}

	//--------------------------------------------------------------------------
	private void Start()
	{
		if( _isError ) return;

		// Relies on every target having created its Unit in Awake, which Unity runs for active
		// scene objects before any Start.
		if( !ThisIsTarget ) {
			// Создать список целей.
			TestAtlasAnimator[] targets = FindObjectsOfType( typeof( TestAtlasAnimator ) ) as TestAtlasAnimator[];
			foreach( TestAtlasAnimator t in targets ) {
				if( t.ThisIsTarget && t.enabled && t.gameObject.activeSelf ) {
					if( t.Unit ) {
						_targets.Add( t.Unit );
					}
				}
			}
		}

		Unit.logicalPosition = InitialPosition;

		Unit.owner = Owner;
		Unit.InitHealthBar( 1, _initialHealth );
		Unit.Play( IdleAnimation );

		Unit.PlayDeployFX( false );
	}

	//--------------------------------------------------------------------------
	void Update()
	{
		// At most one input branch below runs per frame, and the automatic target search runs only
		// when no input was handled.
		if( _isError || ThisIsTarget ) return;

		LogicalPosition = Unit.logicalPosition;
		RealPosition = Unit.transform.position;

		Unit.chargeValue = ChargeValue;

		// Point & Click Movement
		if( Input.GetMouseButtonDown( 0 ) ) {
			TargetLogicalPosition = MouseToLogicalPosition();

			// With targets in the scene a click only moves the unit; attacking a clicked point
			// happens only when there are none.
			if( _targets.Count > 0 ) {

				if( OverrideMoveStartPosition ) {
					Vector3 startPos = Owner != OwnerTypes.Player ? StartPositionForEnemy : StartPositionForPlayer;
					Unit.MoveFromTo( startPos, TargetLogicalPosition, Speed, MoveAnimation );
				}
				else {
                	Unit.MoveTo( TargetLogicalPosition, Speed, MoveAnimation );
				}

			} else {

				_lastFoundTarget = null;

				// Distance is measured in the XY plane, so the start altitude does not matter.
				Vector3 startPos = OverrideMoveStartPosition ? ( Owner != OwnerTypes.Player ? StartPositionForEnemy : StartPositionForPlayer ) : LogicalPosition;

				Vector3 startPosXY = startPos;
				startPosXY.z = 0;
				float distance = Vector2.Distance( startPosXY, TargetLogicalPosition );

				if( distance <= AttackRadius ) {
                    Unit.SetAttackTarget( TargetLogicalPosition );
					Attack();
				}
				else {
                    Unit.SetAttackTarget( TargetLogicalPosition );

					// Вычисляем позицию, в которой юнит остановится, чтобы атаковать цель.
					float t = ( distance - AttackRadius ) / distance;
					// The stop point lies AttackRadius short of the target, e.g. distance 10 and
					// radius 4 give t = 0.6; the Vector2 result drops z.
					Vector3 p = Vector2.LerpUnclamped( startPosXY, TargetLogicalPosition, t );

					Unit.MoveFromTo( startPos, p, Speed, MoveAnimation, AttackAnimation );
				}
			}
		}

		// Режим предпросмотра анимации.
		else if( Input.GetMouseButtonDown( 1 ) ) {
			// Preview moves the unit under the cursor and aims it at that same point.
			Unit.Stop();
			Unit.logicalPosition = MouseToLogicalPosition();

			TargetLogicalPosition = Unit.logicalPosition;
            Unit.SetAttackTarget( TargetLogicalPosition );

			Unit.owner = Owner;

			Unit.PlayPreview();
		}
		else if( Input.GetMouseButtonUp( 1 ) ) {
			Unit.Play( IdleAnimation );
		}
		else if( Input.GetMouseButton( 1 ) ) {
			Unit.logicalPosition = MouseToLogicalPosition();
            Unit.SetAttackTarget( Unit.logicalPosition );
		}
		// Разворачивает юнита в право или влево, в направлении указателя мышки.
		else if( Input.GetMouseButton( 2 ) ) {
			// Look at mouse.
			Unit.logicalPosition = MouseToLogicalPosition();
			// Without a target from the search, the unit is only moved to the cursor.
			if( _lastFoundTarget ) {
				Unit.LookAt( _lastFoundTarget.logicalPosition );
			}
		}

		// Destroy
		else if( Input.GetKeyDown( "space" ) ) {
			Unit.PlayDeathFX( false );
			Unit.Play( "DESTROYED" );
		}
		// Deploy
		else if( Input.GetKeyUp( "space" ) ) {
			Unit.Play( IdleAnimation );
			Unit.PlayDeployFX( false );
		}

		// Play / Stop Autonomous animation
		else if( Input.GetKeyDown( "1" ) ) {
			if( Unit.IsPlaying( Autonomous1 ) ) Unit.Stop( Autonomous1 );
			else Unit.Play( Autonomous1 );
		}
		else if( Input.GetKeyDown( "2" ) ) {
			if( Unit.IsPlaying( Autonomous2 ) ) Unit.Stop( Autonomous2 );
			else Unit.Play( Autonomous2 );
		}
		else if( Input.GetKeyDown( "3" ) ) {
			if( Unit.IsPlaying( Autonomous3 ) ) Unit.Stop( Autonomous3 );
			else Unit.Play( Autonomous3 );
		}

		// Toggle mode.
		else if( Input.GetKeyDown( "r" ) ) {
            // Recalculation mode makes AATools skip spawning pooled objects and deployment timers.
            AASettings.recalculationMode = !AASettings.recalculationMode;
		}

		else if( _lastTargetSearchTime + 0.25f < Time.time ) {
			// The timer advances only when the unit is playing but neither moving nor attacking,
			// so until then the check repeats every frame.
			if( !Unit.isMoving && Unit.isPlaying && !Unit.IsPlaying( AttackAnimation ) ) {
				_lastTargetSearchTime = Time.time;
				_lastFoundTarget = FindTargetUnit();
				if( _lastFoundTarget != null ) {
					Attack();
				}
			}
		}
	}

	//--------------------------------------------------------------------------
	private void Attack()
	{
        Unit.StopMovement();

		if( _lastFoundTarget != null ) {
			TargetLogicalPosition = _lastFoundTarget.logicalPosition;
            if( _lastFoundTarget.HealthBar.ActualHealth <= 0 ) {
                // Restores health before the damage so the target never stays dead.
                _lastFoundTarget.HealthBar.SetHealth( _initialHealth );
            }
			_lastFoundTarget.DamageHealth( 10 );
		}

		if( OverrideAttackStartPosition ) {
			// Юнит стреляет из определённой, заданной точки, а не всегда из своего места.
			Vector3 startPos = Owner != OwnerTypes.Player ? StartPositionForEnemy : StartPositionForPlayer;
			if( RandomInSplashRadius != 0 ) {
            	// The same offset moves the unit and its aim point, so the aim direction is
            	// unchanged.
            	Vector3 randomInSplashRadius = Random.insideUnitCircle * RandomInSplashRadius;
				Unit.logicalPosition = startPos + randomInSplashRadius;
                Unit.SetAttackTarget( TargetLogicalPosition + randomInSplashRadius );
			}
			else {
                Unit.logicalPosition = startPos;
                Unit.SetAttackTarget( TargetLogicalPosition );
			}
		}
		else {
            Unit.SetAttackTarget( TargetLogicalPosition );

            // Drops the unit's z to 0 through the Vector2 cast.
            Unit.logicalPosition = (Vector2)Unit.logicalPosition;
		}

		Unit.Play( AttackAnimation );
	}

	//--------------------------------------------------------------------------
	private AtlasAnimator FindTargetUnit()
	{
		float minDistance = AttackRadius;
		AtlasAnimator foundTarget = null;

		for( int i = 0; i < _targets.Count; i++ ) {
			AtlasAnimator target = _targets[i];
			// Unity's overloaded null check also catches destroyed units.
			if( target == null ) continue; // is destroyed

			float distance = Vector2.Distance( Unit.logicalPosition, target.logicalPosition );
			// Strict comparison: a target exactly at AttackRadius is not chosen, and the nearest
			// one inside wins.
			if( minDistance > distance ) {
				minDistance = distance;
				foundTarget = target;
			}
		}

		return foundTarget;
	}

	//--------------------------------------------------------------------------
	private Vector3 MouseToLogicalPosition()
	{
		Ray ray = Camera.main.ScreenPointToRay( Input.mousePosition );
        // Undoes AATools.LogicalToWorldPosition: subtracts the pivot, divides by cell size, clamps
        // to the map, then mirrors; z is always 0.
        Vector3 orig = ray.origin - AASettings.bothIslandsPivot.position;

        Vector3 units = new Vector3(
			Mathf.Clamp( orig.x / AAMap.CellSizeX, 0f, AAMap.MapSizeX ),
            Mathf.Clamp( orig.y / AAMap.CellSizeY, 0f, AAMap.MapSizeY ),
			0
        );

        if( AASettings.invertXY ) {
			units.x = AAMap.MapSizeX - units.x;
			units.y = AAMap.MapSizeY - units.y;
		}

		return units;
    }
}
