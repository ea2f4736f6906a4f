/*
 * Drives a small creature that hops across the cube grid. After a random pause it idles, turns or
 * steps forward, and each action ends in a quarter-second hop that schedules the next pause.
 * Raycasts one cube long decide whether it steps onto the floor ahead, climbs one cube or drops
 * one level. When it is blocked it enters a forced-move state and keeps turning left until a step
 * succeeds. A separate loop runs every half second and snaps the pet onto whatever is below it, or
 * destroys it when nothing is within 10 units.
 */
using UnityEngine;
using System.Collections;

public class DigPetController : MonoBehaviour {

	/// <summary>
	/// move makes the next AI action try to step forward; it is set after a blocked step.
	/// </summary>
	public enum ForceStateEnum{none, move};
	public enum JumpTypeEnum{idle, turn, forward, forwardUp};
	public enum TurnLockEnum{none, left, right};
	/// <summary>
	/// Visual child that is lifted along its up axis during hops, while the root moves between grid
	/// cells.
	/// </summary>
	public Transform child;
	/// <summary>
	/// Sampled over 0..1 during each hop and multiplied by the pet's x scale to give the child's
	/// lift.
	/// </summary>
	public AnimationCurve hopCurve;

	private ForceStateEnum forceState = ForceStateEnum.none;
	private TurnLockEnum turnLock = TurnLockEnum.none;

	/// <summary>
	/// The pose each action ends on. JumpAction snaps to it after animating, and OnEnable restores
	/// it.
	/// </summary>
	private Quaternion targetRotation;
	private Vector3 targetPosition;
	
	public AudioClip jumpSound;
	private AudioSource source;

	private bool isMoving = false;

	public LayerMask layers;

	void Awake()
	{
		targetPosition = transform.position;
		targetRotation = transform.localRotation;

	}
	void OnDestroy()
	{
	}
	void Start()
	{
		source = GetComponent<AudioSource>();
	}
	/// <summary>
	/// Snaps back to the last target pose so a pet disabled mid-hop resumes on a grid position,
	/// then restarts the fall check and the AI loop, dropping an action still scheduled so only one
	/// loop runs.
	/// </summary>
	void OnEnable()
	{
		transform.localRotation = targetRotation;
		transform.position = targetPosition;

		StartCoroutine(CheckShouldFall());
		CancelInvoke("AIAction");
		NextAIAction();
	}

	void NextAIAction()
	{
		// Random.Range with floats includes both ends, so the pause lasts 0.5 to 2 seconds.
		Invoke("AIAction", UnityEngine.Random.Range(0.5f,2f));
	}

	void AIAction ()
	{
		isMoving = true;
		if (forceState == ForceStateEnum.move)
		{
			StartCoroutine("MoveForward");
			return;
		}
		else{
			// Random.Range(0,100) gives 0..99. A remainder of 1 moves forward, 2 turns, and 0
			// idles: 34 % 3 = 1 moves forward. Remainder 0 covers 34 of the 100 values, so idling
			// is slightly more likely.
			switch (UnityEngine.Random.Range(0, 100) % 3)
			{
				case 1:
					StartCoroutine("MoveForward");
					break;
				case 2:
					StartCoroutine("Turn");
					break;
				default:
					StartCoroutine("Idle");
					break;
			}
		}

	}
	IEnumerator MoveForward()
	{
		// Something is within one cube straight ahead: the pet climbs it if it is one cube high
		// and climbable, otherwise it turns in forced-move mode.
		if (AnythingInFront())
		{
			if (IsFrontHeightOne())
			{
				forceState = ForceStateEnum.none;
				// The target is one cube forward and one cube up, on top of the obstacle.
				targetPosition = transform.position + transform.forward * CubeGenerator.ins.CubeSize + transform.up * CubeGenerator.ins.CubeSize;
				StartCoroutine(JumpAction(JumpTypeEnum.forward));
			}
			else{
				forceState = ForceStateEnum.move;
				StartCoroutine("Turn");		
			}
			yield break;
		}


		// The way ahead is clear: the pet steps forward onto a floor directly below the next cell,
		// or steps down one level onto a floor up to two cubes below; otherwise it turns.
		if (IsBaseInFront()){
			forceState = ForceStateEnum.none;
			targetPosition = transform.position + transform.forward * CubeGenerator.ins.CubeSize;
			StartCoroutine(JumpAction(JumpTypeEnum.forward));
		}
		else if (IsLowBaseInFront())
		{
			forceState = ForceStateEnum.none;			
			targetPosition = transform.position + transform.forward * CubeGenerator.ins.CubeSize + transform.up * -1 * CubeGenerator.ins.CubeSize;
			StartCoroutine(JumpAction(JumpTypeEnum.forward));			
		}
		else{
			forceState = ForceStateEnum.move;
			StartCoroutine("Turn");		
		}

		yield return null;

	}

	IEnumerator Idle()
	{
		StartCoroutine(JumpAction(JumpTypeEnum.idle));
		yield return null;
	}

	IEnumerator Turn()
	{
		// Forced-move turns always face left. Free turns pick left or right from
		// Random.Range(0,100) % 2, with 50 values each.
		if (forceState == ForceStateEnum.move)
			targetRotation = Quaternion.LookRotation(transform.right * - 1 , transform.up);
		else{
			if (UnityEngine.Random.Range(0, 100) % 2 == 1)
				targetRotation = Quaternion.LookRotation(transform.right * - 1 , transform.up);
			else
				targetRotation = Quaternion.LookRotation(transform.right , transform.up);
		}

		// A turn animates only the rotation; targetPosition stays where it was.
		StartCoroutine(JumpAction(JumpTypeEnum.turn));
		yield return null;
	}

	private bool FindWhereToGo()
	{

		return false;
	}

	/// <summary>
	/// Casts down one cube length from the cell ahead. A mini cube always counts; a special object
	/// counts only when it is jumpable and its up matches the pet's up.
	/// </summary>
	bool IsBaseInFront()
	{
		RaycastHit cubeHit;		
		if (Physics.Raycast(transform.position + transform.forward * CubeGenerator.ins.CubeSize, transform.up * -1, out cubeHit, CubeGenerator.ins.CubeSize))
		{
			if (cubeHit.transform.GetComponent<MiniCube>() != null)
			{
				return true;
			}
			else if (cubeHit.transform.GetComponent<SpecialObj>() != null)
			{
				if (cubeHit.transform.GetComponent<SpecialObj>().transform.up == transform.up)
					return cubeHit.transform.GetComponent<SpecialObj>().isJumpable;
				else
					return false;
			}
		}

		return false;
	}

	/// <summary>
	/// The same test over two cube lengths, so it also finds a floor one level lower. It is reached
	/// only after IsBaseInFront has failed.
	/// </summary>
	bool IsLowBaseInFront()
	{
		RaycastHit cubeHit;		
		if (Physics.Raycast(transform.position + transform.forward * CubeGenerator.ins.CubeSize, transform.up * -1, out cubeHit, CubeGenerator.ins.CubeSize * 2))
		{
			if (cubeHit.transform.GetComponent<MiniCube>() != null)
			{
				return true;
			}
			else if (cubeHit.transform.GetComponent<SpecialObj>() != null)
			{
				if (cubeHit.transform.GetComponent<SpecialObj>().transform.up == transform.up)
					return cubeHit.transform.GetComponent<SpecialObj>().isJumpable;
				else
					return false;
			}
		}

		return false;
	}

	bool IsFrontHeightOne()
	{
		RaycastHit cubeHit;
		// The obstacle counts as one cube high only when the space above it is clear and the thing
		// directly ahead is a mini cube or a jumpable special object.
		if (!Physics.Raycast(transform.position + transform.up * CubeGenerator.ins.CubeSize, 
						transform.forward , CubeGenerator.ins.CubeSize))
			if(Physics.Raycast(transform.position, 
				transform.forward, out cubeHit, CubeGenerator.ins.CubeSize))
		{
			if (cubeHit.transform.GetComponent<MiniCube>() != null)
			{
				return true;
			}
			else if (cubeHit.transform.GetComponent<SpecialObj>() != null)
			{
				return cubeHit.transform.GetComponent<SpecialObj>().isJumpable;
			}
		}

		return false;
	}

	/// <summary>
	/// Any collider within one cube straight ahead counts, whatever its type.
	/// </summary>
	bool AnythingInFront()
	{
		return Physics.Raycast(transform.position, 
		                       transform.forward 
		                       ,CubeGenerator.ins.CubeSize);

	}

	IEnumerator JumpAction(JumpTypeEnum jumpType)
	{
		float lerpValue = 0f;
		Vector3 childStartPosition = child.transform.localPosition;
		Quaternion startRotation = transform.localRotation;
		Vector3 startPosition = transform.position;

		if (jumpSound != null)
			source.PlayOneShot(jumpSound);

		while(lerpValue < 1f)
		{
			// Dividing by 0.25 makes a hop last about a quarter second: at 60 fps each frame adds
			// about 0.067, so a hop takes about 15 frames.
			lerpValue += Time.deltaTime / 0.25f;

			if (jumpType == JumpTypeEnum.turn)
				transform.localRotation = Quaternion.Slerp(startRotation, targetRotation, lerpValue);

			if (jumpType == JumpTypeEnum.forward || jumpType == JumpTypeEnum.forwardUp)
				transform.position = Vector3.Slerp(startPosition, targetPosition, lerpValue);

			// Resetting the child first keeps the lift from piling up frame after frame.
			child.transform.localPosition = childStartPosition;
			child.transform.position += child.transform.up * (hopCurve.Evaluate(lerpValue) * transform.lossyScale.x);
			yield return null;
		}

		// Ends exactly on the target pose, whatever size the last frame's step was.
		transform.localRotation = targetRotation;
		transform.position = targetPosition;
		child.transform.localPosition = childStartPosition;
		isMoving = false;
		// The next pause is scheduled only when a hop finishes, so one action chain runs at a
		// time.
		NextAIAction();
	}

	IEnumerator CheckShouldFall()
	{
		while (true)
		{
			Drop();
			yield return new WaitForSeconds(0.5f);
		}
	}

	/// <summary>
	/// Snaps the pet on top of whatever is below within 10 units; with nothing below, the pet is
	/// destroyed. A pet standing on its target stays where it lands; a forward hop, which is away
	/// from its target, still ends where it was going.
	/// </summary>
	void Drop()
	{
		RaycastHit cubeHit;
		if (Physics.Raycast(transform.position, 
		                    transform.up * -1 
		                    , out cubeHit
		                    , 10 ))
		{
			bool onTarget = transform.position == targetPosition;
			// Places the pet one cube size above the transform of whatever the ray hit.
			transform.position = cubeHit.transform.position + transform.up * CubeGenerator.ins.CubeSize;
			if (onTarget)
				targetPosition = transform.position;
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void Update()
	{

	}
}
