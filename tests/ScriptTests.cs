/*
 * Checks the vehicle and mill wheel scripts through the example host's own helpers. Each test
 * builds the example car with Program.MakeCar and changes the settings it is about. It then drives
 * the car with Send and Frames and reads back collider values, mesh transforms, body rotation,
 * velocity and the captured console log. The constructor resets the static input axes and frame
 * time, so a result depends only on its own test's changes.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

// Input, Time and VehicleController's scratch fields are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test makes the example's car, changes what it is about, then sends the engine's messages.
public class ScriptTests {
	/// <summary>
	/// Debug writes to the console, so pointing the console here lets tests count "Error: " and
	/// "Warning: " lines.
	/// </summary>
	StringWriter log = new StringWriter();
	/// <summary>
	/// xUnit makes a new instance for each test, so each test starts from a fresh car.
	/// </summary>
	VehicleController car = Program.MakeCar();

	public ScriptTests() {
		Console.SetOut(log);
		// At 0.02 s a frame, 50 frames make one second.
		Time.deltaTime = 0.02f;
		// With these inputs the tests expect rear wheels at 0.5 × 200 = 100 motor torque and 0.5 ×
		// 500 = 250 brake torque, and front wheels at -0.5 × 30 = -15 degrees of steering.
		Input.axes["Vertical"] = 0.5f;
		Input.axes["Horizontal"] = -0.5f;
		Input.axes["Jump"] = 0.5f;
	}

	static void Near(Vector3 expected, Vector3 actual) {
		// Three decimal places absorb float error from the quaternion maths.
		Assert.Equal(expected.x, actual.x, 3);
		Assert.Equal(expected.y, actual.y, 3);
		Assert.Equal(expected.z, actual.z, 3);
	}

	[Fact]
	public void MillWheelTurnsFiftyDegreesASecondFromStart() {
		GameObject mill = new GameObject("Mill");
		mill.AddComponent<Muehlenrad>();
		Program.Frames(10, mill);
		// Ten frames of 0.02 s give 10 degrees, that is 50 degrees a second; sending Start again
		// is expected to reset the angle, so one more frame reads 1.
		Assert.Equal(10, mill.transform.localEulerAngles.z, 3);
		Program.Send("Start", mill);
		Program.Frames(1, mill);
		Assert.Equal(1, mill.transform.localEulerAngles.z, 3);
	}

	[Fact]
	public void SetUpDropsWheelsBeyondNumWheelsAndSetsTheCentreOfMass() {
		car.NumWheels = 3;
		Program.Send("Awake", car.gameObject);
		Assert.True(car.IsInitialized);
		Assert.Equal(3, car.Wheels.Count);
		Assert.Equal(car.CenterOfMass, car.rigidbody.centerOfMass);
		Assert.Equal("", log.ToString());
	}

	[Theory]
	[InlineData("Nitro", "Horizontal", "Jump", true)]
	[InlineData("Vertical", "Nitro", "Jump", true)]
	[InlineData("Vertical", "Horizontal", "Nitro", true)]
	[InlineData("Vertical", "Horizontal", "Jump", false)]
	public void SetUpFailureLogsAndStopsTheVehicle(string throttle, string steering, string eBrake, bool hasCollider) {
		car.ThrottleAxisName = throttle;
		car.SteeringAxisName = steering;
		car.EBrakeButtonName = eBrake;
		if(!hasCollider) {
			car.Wheels[0].Collider = null;
		}
		Program.Send("Awake", car.gameObject);
		Program.Frames(1, car.gameObject);
		Assert.False(car.IsInitialized);
		// Splitting on the marker yields one more piece than there are occurrences.
		Assert.Equal(2, log.ToString().Split("Error: ").Length - 1);
		Assert.Equal(car.CenterOfMass, car.rigidbody.centerOfMass);
		Assert.Equal(0, car.Wheels[2].Collider.motorTorque);
		// The velocity set in MakeCar is expected to come through unchanged, so the speed cap must
		// not have acted.
		Assert.Equal(new Vector3(30, -2, 40), car.rigidbody.velocity);
	}

	[Fact]
	public void SetUpWarningsLeaveTheVehicleRunning() {
		car.Wheels[0].HasTorque = true;
		car.Wheels[1].Transform = null;
		car.EBrakePower = 0;
		car.HasInAirControl = false;
		Program.Send("Awake", car.gameObject);
		Assert.True(car.IsInitialized);
		// Each of the four changes above is expected to give one warning.
		Assert.Equal(4, log.ToString().Split("Warning: ").Length - 1);
		Assert.DoesNotContain("Error: ", log.ToString());
	}

	[Fact]
	public void DriveFeedsTheInputToTheWheelsThatHaveTorqueEBrakeOrSteering() {
		car.Wheels[0].Torque = 300;
		Program.Send("Awake", car.gameObject);
		Program.Frames(1, car.gameObject);
		Assert.Equal(0, car.Wheels[0].Collider.motorTorque);
		Assert.Equal(0, car.Wheels[0].Collider.brakeTorque);
		Assert.Equal(-15, car.Wheels[0].Collider.steerAngle);
		Assert.Equal(100, car.Wheels[2].Collider.motorTorque);
		Assert.Equal(250, car.Wheels[2].Collider.brakeTorque);
		Assert.Equal(0, car.Wheels[2].Collider.steerAngle);
	}

	// Unnamed inputs read as 0, in the air too, whether or not the wheels still use them.
	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void VehicleWithoutInputNamesRuns(bool wheelsUseInputs) {
		car.ThrottleAxisName = car.SteeringAxisName = car.EBrakeButtonName = "";
		foreach(WheelControl wheel in car.Wheels) {
			if(!wheelsUseInputs) {
				wheel.HasTorque = wheel.HasSteering = wheel.HasEBrake = false;
			}
			wheel.Collider.isGrounded = false;
		}
		Program.Send("Awake", car.gameObject);
		Program.Frames(1, car.gameObject);
		Assert.True(car.IsInitialized);
		Assert.Equal(0, car.Wheels[2].Collider.motorTorque);
		// 100 rpm is 600 degrees a second, so 12 degrees in one 0.02 s frame, in the air as well.
		Assert.Equal(12, car.Wheels[0].Rotation, 3);
		Assert.Equal(Quaternion.identity, car.transform.rotation);
	}

	[Fact]
	public void WheelMeshRestsOneRadiusAboveTheGroundOrAtFullTravelAndSpins() {
		car.Wheels[1].Collider.transform.position = new Vector3(0.8f, 5, 1.3f);
		car.Wheels[3].Transform = null;
		Program.Send("Awake", car.gameObject);
		Program.Frames(10, car.gameObject);
		Near(new Vector3(-0.8f, 0.4f, 1.3f), car.Wheels[0].Transform.position);
		// Wheel 0's collider at y 0.6 puts the mesh one radius, 0.4, above the ground; at y 5 the
		// ground is beyond the 0.3 suspension plus the radius, so the expected height is 5 - 0.3 =
		// 4.7.
		Near(new Vector3(0.8f, 4.7f, 1.3f), car.Wheels[1].Transform.position);
		Assert.Equal(120, car.Wheels[0].Rotation, 3);
		Assert.Equal(Quaternion.Euler(car.Wheels[0].Rotation, -15, 0), car.Wheels[0].Transform.rotation);
		// Wheel 3 has no mesh transform, and its rotation is expected to stay 0.
		Assert.Equal(0, car.Wheels[3].Rotation);
	}

	[Fact]
	public void InAirControlTurnsTheBodyOnlyWhenNoWheelTouchesTheGround() {
		Program.Send("Awake", car.gameObject);
		foreach(WheelControl wheel in car.Wheels) {
			wheel.Collider.isGrounded = false;
		}
		car.Wheels[3].Collider.isGrounded = true;
		Program.Frames(1, car.gameObject);
		// One wheel is still grounded, so the body is expected not to turn.
		Assert.Equal(Quaternion.identity, car.transform.rotation);

		car.Wheels[3].Collider.isGrounded = false;
		// A one-second frame makes the turn equal to the per-second speeds.
		Time.deltaTime = 1;
		Program.Frames(1, car.gameObject);
		// Steering -0.5 at 30 and 10 degrees a second of yaw and roll, throttle 0.5 at 20 of pitch.
		Quaternion expected = Quaternion.Euler(-10, -15, 5);
		Near(expected * Vector3.up, car.transform.up);
		Near(expected * Vector3.forward, car.transform.rotation * Vector3.forward);
	}

	[Fact]
	public void SpeedCapCutsOnlyAHorizontalSpeedOverIt() {
		Program.Send("Awake", car.gameObject);
		Program.Frames(1, car.gameObject);
		// Horizontal speed (30, 40) is 50, over the cap of 20, so it scales by 0.4 to (12, 16)
		// while y stays -2.
		Near(new Vector3(12, -2, 16), car.rigidbody.velocity);
		car.rigidbody.velocity = new Vector3(3, -2, 4);
		Program.Frames(1, car.gameObject);
		// Horizontal speed 5 is under the cap, so the velocity is left as it is.
		Assert.Equal(new Vector3(3, -2, 4), car.rigidbody.velocity);
	}
}
