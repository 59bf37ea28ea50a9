/*
 * Drives a Rigidbody vehicle from Unity input axes through a list of wheel colliders and keeps the
 * visible wheel objects matched to them. Awake runs Initialize, which trims the wheel list and
 * checks axis names and wheel setup. On errors Initialize clears IsInitialized, and Update and
 * FixedUpdate then do nothing. Each frame, Update writes motor, brake and steer values to every
 * collider. It then rotates the body directly while no wheel is grounded, if in-air control is on,
 * and finally places each wheel object. FixedUpdate separately caps horizontal speed.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class WheelControl {
    
	[SerializeField]
	public WheelCollider Collider;
	[SerializeField]
	public Transform Transform;
	[SerializeField]
	public float Rotation = 0;
	[SerializeField]
	public float SteerAngle = 0;
	[SerializeField]
	public float Torque = 0;
	
	[SerializeField]
	public bool HasSteering = false;
	[SerializeField]
	public bool HasTorque = false;
	[SerializeField]
	public bool HasEBrake = false;
}

[System.Serializable]
[RequireComponent(typeof(Rigidbody))]
public class VehicleController : MonoBehaviour {
	
	[SerializeField]
	public int NumWheels;
	
	[SerializeField]
	public string ThrottleAxisName = "Vertical";

 	[SerializeField]
	public string SteeringAxisName = "Horizontal";

 	[SerializeField]
	public string EBrakeButtonName = "Jump";
	
	[SerializeField]
	public float EBrakePower;
	
	[SerializeField]
	public Vector3 CenterOfMass = new Vector3();
	
	[SerializeField]
	public List<WheelControl> Wheels = new List<WheelControl>();
	
	[SerializeField]
	public bool HasInAirControl = false;
	
	[SerializeField]
	public float InAirYawSpeed = 0;

 	[SerializeField]
	public float InAirPitchSpeed = 0;

 	[SerializeField]
	public float InAirRollSpeed = 0;
	
	[SerializeField]
	public bool LimitHorizontalVelocity = false;
	
	[SerializeField]
	public float MaxHorizontalVelocity = 0;
	
	private Vector3 currentVelocity;
	/// <summary>
	/// These scratch values are static, so every vehicle instance shares them; each is assigned
	/// before it is read within a single call.
	/// </summary>
	private static Vector3 colliderCenterPoint;
	private static RaycastHit raycastHit;
	private static float maxWheelDistance;
	private static float wheelDistance;
	/// <summary>
	/// The Update loops and OnGround all share index, so every loop sets it to 0 first; Update's
	/// second loop relies on that reset after OnGround has moved it.
	/// </summary>
	private static int index;
	
	public bool IsInitialized {
		get;
		private set;
	}
	
	void Awake() {
		Initialize();
		
		if(!IsInitialized) {
			Debug.LogError(string.Format("VehicleController: There were problems initializing {0}. This class will not run.", gameObject.name));
		}
		
		// The center of mass is applied even when initialization failed.
		rigidbody.centerOfMass = CenterOfMass;
	}
	
	void FixedUpdate() {
		if(!IsInitialized) {
			return;
		}
		
		// Only x and z are capped and y is kept: velocity (6,2,8) with a maximum of 5 has
		// horizontal length 10, so it becomes (0.6,0,0.8)*5 = (3,0,4), and y=2 is restored to give
		// (3,2,4).
		if(LimitHorizontalVelocity) {
			currentVelocity = rigidbody.velocity;
			currentVelocity.y = 0;
			if(currentVelocity.sqrMagnitude > MaxHorizontalVelocity * MaxHorizontalVelocity) {
				currentVelocity.Normalize();
				currentVelocity *= MaxHorizontalVelocity;
				currentVelocity.y = rigidbody.velocity.y;
				rigidbody.velocity = currentVelocity;
			}
		}
	}
	
	void Update() {
		if(!IsInitialized) {
			return;
		}
		
		index = 0;
		
		while(index < Wheels.Count) {
			WheelUpdate(Wheels[index]);
			index++;
		}
		
		if(HasInAirControl && !OnGround()) {
			// Turning about local down by the negated steering input equals turning about local up
			// by the input; roll also follows the steering axis, and pitch follows the throttle
			// axis.
			transform.Rotate(Vector3.down, -GetAxis(SteeringAxisName) * InAirYawSpeed * Time.deltaTime, Space.Self);
			transform.Rotate(Vector3.right, -GetAxis(ThrottleAxisName) * InAirPitchSpeed * Time.deltaTime, Space.Self);
			transform.Rotate(Vector3.forward, -GetAxis(SteeringAxisName) * InAirRollSpeed * Time.deltaTime, Space.Self);
		}
		
		index = 0;
		
		while(index < Wheels.Count) {
			AlignWheel(Wheels[index]);
			index++;
		}
	}
	
	void AlignWheel(WheelControl wheel) {
		if(wheel.Transform == null) {
			return;
		}
		
		// The ray reaches suspension travel plus radius, the lowest point the wheel's bottom can
		// sit below the collider center; with no hit the wheel hangs at full extension.
		wheelDistance = maxWheelDistance = wheel.Collider.suspensionDistance + wheel.Collider.radius;
		colliderCenterPoint = wheel.Collider.transform.TransformPoint(wheel.Collider.center);
		
		if(Physics.Raycast(colliderCenterPoint, -wheel.Collider.transform.up, out raycastHit, maxWheelDistance)) {
			wheelDistance = raycastHit.distance;
		}
		
		// rpm times 6 gives degrees per second (360 degrees per revolution over 60 seconds), so
		// 100 rpm over a 0.02 s frame adds 12 degrees.
		wheel.Rotation += wheel.Collider.rpm * Time.deltaTime * 6;
		// Moving down by the hit distance less the radius keeps the object's center one radius
		// above the hit point, so its bottom rests there.
		wheel.Transform.position = colliderCenterPoint - (wheel.Collider.transform.up * (wheelDistance - wheel.Collider.radius));
		wheel.Transform.rotation = wheel.Collider.transform.rotation * Quaternion.Euler(wheel.Rotation, wheel.Collider.steerAngle, 0);
	}
	
	void Initialize() {
		IsInitialized = true;
		
		// Entries past NumWheels are dropped; a shorter list is left unchanged, and the check loop
		// below covers only the entries present.
		if(NumWheels < Wheels.Count) {
			Wheels.RemoveRange(NumWheels, Wheels.Count - NumWheels);
			Wheels.TrimExcess();
		}
			
		bool isThrottleAxisSet = !string.IsNullOrEmpty(ThrottleAxisName);
		bool isSteeringAxisSet = !string.IsNullOrEmpty(SteeringAxisName);
		bool isEBrakeButtonSet = !string.IsNullOrEmpty(EBrakeButtonName);
			
		bool aWheelHasTorque = false;
		bool aWheelHasSteering = false;
		bool isInAirControlSet = InAirYawSpeed != 0 || InAirPitchSpeed != 0 || InAirRollSpeed != 0;

		if(isThrottleAxisSet) {
			// Input.GetAxis throws for a name not defined in the Input Manager, so one read here
			// tests the name and the value is ignored; the e-brake button is tested the same way,
			// so it must be defined as an axis.
			try {
				Input.GetAxis(ThrottleAxisName);
			}
			catch {
				Debug.LogError(string.Format("VehicleController: {0}'s throttle axis ({1}) is not a valid axis name.", gameObject.name, ThrottleAxisName));
				IsInitialized = false;
			}
		}
		if(isSteeringAxisSet) {
			try {
				Input.GetAxis(SteeringAxisName);
			}
			catch {
				Debug.LogError(string.Format("VehicleController: {0}'s steering axis ({1}) is not a valid axis name.", gameObject.name, SteeringAxisName));
				IsInitialized = false;
			}
		}
		if(isEBrakeButtonSet) {
			try {
				Input.GetAxis(EBrakeButtonName);
			}
			catch {
				Debug.LogError(string.Format("VehicleController: {0}'s e-brake button ({1}) is not a valid button name.", gameObject.name, EBrakeButtonName));
				IsInitialized = false;
			}
		}
		
		index = 0;
		
		while(index < NumWheels && index < Wheels.Count) {
			WheelControl wheel = Wheels[index];
			
			if(wheel.HasTorque) {
				if(wheel.Torque != 0) {
					aWheelHasTorque = true;
				}
				else {
					Debug.LogWarning(string.Format("VehicleController: {0}'s wheel #{1} is set to have torque but no torque value.", gameObject.name, index + 1));
				}
			}
			
			if(wheel.HasSteering) {
				if(wheel.SteerAngle != 0) {
					aWheelHasSteering = true;
				}
				else {
					Debug.LogWarning(string.Format("VehicleController: {0}'s wheel #{1} is set to have steering but no steer angle.", gameObject.name, index + 1));
				}
			}
			
			if(wheel.Transform == null) {
				Debug.LogWarning(string.Format("VehicleController: {0}'s wheel #{1} does not have an object.", gameObject.name, index + 1));
			}
			
			// A missing collider is an error because WheelUpdate, OnGround and AlignWheel all use
			// it without a check; a missing Transform only warns, since AlignWheel skips that
			// wheel.
			if(wheel.Collider == null) {
				Debug.LogError(string.Format("VehicleController: {0}'s wheel #{1} does not have a wheel collider.", gameObject.name, index + 1));
				IsInitialized = false;
			}
			
			index++;
		}
			
		// The checks from here on only warn and leave IsInitialized unchanged.
		if(isThrottleAxisSet && !aWheelHasTorque) {
			Debug.LogWarning(string.Format("VehicleController: {0} has a throttle axis but no wheels with torque.", gameObject.name));
		}
		if(!isThrottleAxisSet && aWheelHasTorque) {
			Debug.LogWarning(string.Format("VehicleController: {0} has wheels with torque but no throttle axis.", gameObject.name));
		}
		if(isSteeringAxisSet && !aWheelHasSteering) {
			Debug.LogWarning(string.Format("VehicleController: {0} has a steering axis but no wheels with steering angles.", gameObject.name));
		}
		if(!isSteeringAxisSet && aWheelHasSteering) {
			Debug.LogWarning(string.Format("VehicleController: {0} has wheels with steering angles but no steering axis.", gameObject.name));
		}
		if(isEBrakeButtonSet && EBrakePower == 0) {
			Debug.LogWarning(string.Format("VehicleController: {0} has an e-brake button but no e-brake power.", gameObject.name));
		}
		if(!isEBrakeButtonSet && EBrakePower != 0) {
			Debug.LogWarning(string.Format("VehicleController: {0} has e-brake power but no e-brake button.", gameObject.name));
		}
		if(HasInAirControl && !isInAirControlSet) {
			Debug.LogWarning(string.Format("VehicleController: {0} has in-air control but has no in-air speeds.", gameObject.name));
		}
		if(!HasInAirControl && isInAirControlSet) {
			Debug.LogWarning(string.Format("VehicleController: {0} has in-air speeds but does not have in-air control.", gameObject.name));
		}
		if(LimitHorizontalVelocity && MaxHorizontalVelocity == 0) {
			Debug.LogWarning(string.Format("VehicleController: {0} has a maximum horizontal velocity of 0.", gameObject.name));
		}
	}
	
	/// <summary>
	/// Returns true as soon as any wheel collider is grounded; with an empty list it returns false,
	/// so in-air control would apply every frame.
	/// </summary>
	bool OnGround() {
		index = 0;
		
		while(index < Wheels.Count) {
			if(Wheels[index].Collider.isGrounded) {
				return true;
			}
			index++;
		}
		
		return false;
	}
	
	void WheelUpdate(WheelControl wheel) {
		// Motor torque is written only for wheels with torque; the others keep theirs.
		if(wheel.HasTorque) {
			wheel.Collider.motorTorque = wheel.Torque * GetAxis(ThrottleAxisName);
		}
		if(wheel.HasEBrake) {
			wheel.Collider.brakeTorque = EBrakePower * GetAxis(EBrakeButtonName);
		}
		if(wheel.HasSteering) {
			wheel.Collider.steerAngle = wheel.SteerAngle * GetAxis(SteeringAxisName);
		}
	}
	
	// An input left unnamed reads as 0, as Initialize only warns of it; Input.GetAxis throws for it.
	float GetAxis(string axisName) {
		return string.IsNullOrEmpty(axisName) ? 0 : Input.GetAxis(axisName);
	}
}
