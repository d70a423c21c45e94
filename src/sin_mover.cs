/*
 * Makes an object drift and sway: each physics step places it on sine curves around its starting
 * local position in X and Y, and tilts it about the Z axis with a cosine. Init records the start
 * pose and gives each instance random phase offsets; in play mode it also scales the ranges and
 * adds a random start offset. When change_Cicle is set, ChangeCicle now and then picks new targets
 * that the per-axis offsets ease toward, which shifts the phase of the motion.
 */
using UnityEngine;

[ExecuteInEditMode]
public class sin_mover : MonoBehaviour {

	[Space(6)]
	public bool Simulation;
	private bool _prevSimulationState;
	private Vector3 _positionBeforeSimulation;
	public float Scale = 1;
    public float max_move_X = 1;
    public float max_move_Y = 1;
    public float max_move_Z = 1;
    public bool change_Cicle = false;
    public float max_rot_Y = 15;
    public float speedMove = 0.3f;


    private float rand_x;
    private float rand_y;
    private float rand_z;
    private float change_x;
    private float change_y;
    private float change_z;
    private float prev_change_x;
    private float prev_change_y;
    private float prev_change_z;
    private float startRotY;
    private int timerToChange;
    private Transform thisTransform;
    private Vector3 startPosition;

    // Use this for initialization
    void Start () {
		Init ();
	}

	void Init()
    {
        thisTransform = transform;
        startPosition = transform.localPosition;
        Quaternion rotation = transform.localRotation;
        Vector3 axis;
        // Only the angle is kept as the start rotation; it is in degrees and is later added to the
        // sway angle about Z.
        rotation.ToAngleAxis (out startRotY, out axis);
        if (Application.isPlaying) {
			max_move_X *= Scale;
			max_move_Y *= Scale;
			max_move_Z *= Scale;
			thisTransform.localPosition = new Vector3 (thisTransform.position.x + Random.Range (max_move_X * -1, max_move_X), thisTransform.localPosition.y + Random.Range (max_move_Y * -1, max_move_Y), thisTransform.localPosition.z + Random.Range (max_move_Z * -1, max_move_Z));
        } 
		int range = 10000;
        // The integer Random.Range gives a phase offset from -10000 to 9999 frames, so instances
        // started together do not move in step.
        rand_x = Random.Range(-range, range);
        rand_y = Random.Range(-range, range);
        rand_z = Random.Range(-range, range);
    }

    /// <summary>
    /// One counter advances on every call, and FixedUpdate makes three calls per step. At counts
    /// 100 through 103 (reset to 0 at 103) each call returns a new integer from -25 to 24 when
    /// change_Cicle is set. The next 99 calls return the previous value, so which axis gets the new
    /// values rotates from round to round.
    /// </summary>
    public float ChangeCicle(float prev_change) {
        timerToChange++;
            if (timerToChange >= 100)
            {
                if (timerToChange > 102)
                {
                    timerToChange = 0;
                }
                if (change_Cicle)
                {
                    float rand = Random.Range(-25, 25);
                    return (rand);
                }
                else
                {
                    return prev_change;
                }
            }
            else {
                return prev_change;
            }
            
    }

    void FixedUpdate()
    {
        prev_change_x = ChangeCicle(prev_change_x);
        prev_change_y = ChangeCicle(prev_change_y);
        prev_change_z = ChangeCicle(prev_change_z);
        // Each step closes 1/50 of the gap to the target: starting at 0 with a target of 25 gives
        // 0.5, then 0.99, so the phase eases toward its new value instead of jumping.
        change_x = change_x + (prev_change_x - change_x)/50;
        change_y = change_y + (prev_change_y - change_y)/50;
        change_z = change_z + (prev_change_z - change_z)/50;

        // The divisor equals 100 / speedMove, so with 0.3 one full sine cycle takes about 2094
        // frames; the amplitude is half of max_move, so the total swing equals max_move.
        float pos_x = startPosition.x + Mathf.Sin((Time.frameCount + change_x + rand_x) / (1f/speedMove*100f)) * max_move_X / 2;
        float pos_y = startPosition.y + Mathf.Sin((Time.frameCount + change_y + rand_y) / (1f / speedMove * 100f)) * max_move_Y / 2;
        float pos_z = startPosition.z + Mathf.Sin((Time.frameCount + change_z + rand_z) / (1f / speedMove * 100f)) * max_move_Z / 2;
        thisTransform.localPosition = new Vector3(pos_x, pos_y, thisTransform.localPosition.z);

        // The tilt advances at 0.8 times the rate of the position sines and reuses rand_x as its
        // phase. It swings half of max_rot_Y to either side of the start angle and sets the world
        // rotation about Vector3.forward.
        float angle = Mathf.Cos((Time.frameCount * 0.8f + rand_x) / (1f / speedMove * 100f)) * max_rot_Y / 2 + startRotY;
        transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
    }

}
