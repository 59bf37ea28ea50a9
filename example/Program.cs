// Plays the engine's part for the two scripts: makes a car and a mill wheel, sends Awake and Start,
// then runs frames of FixedUpdate and Update, first with the wheels on the ground and turning, then
// with every wheel off the ground. Arguments: throttle, steering and e-brake, from -1 to 1.
using System;
using System.Globalization;
using UnityEngine;

public class Program {
	static void Main(string[] args) {
		string[] axisNames = { "Vertical", "Horizontal", "Jump" };
		for(int i = 0; i < axisNames.Length; i++) {
			Input.axes[axisNames[i]] = i < args.Length ? float.Parse(args[i], CultureInfo.InvariantCulture) : 0;
		}
		Time.deltaTime = 0.02f;
		VehicleController car = MakeCar();
		GameObject mill = new GameObject("Mill");
		mill.AddComponent<Muehlenrad>();
		GameObject[] objects = { car.gameObject, mill };
		Send("Awake", objects);
		Send("Start", objects);

		Frames(50, objects);
		Console.WriteLine("After 1 s on the ground:");
		PrintWheels(car);
		Console.WriteLine(string.Format("car velocity {0}", car.rigidbody.velocity));

		foreach(WheelControl wheel in car.Wheels) {
			wheel.Collider.isGrounded = false;
			wheel.Collider.transform.position += new Vector3(0, 2, 0);
		}
		Frames(50, objects);
		Console.WriteLine("After 1 s more in the air:");
		PrintWheels(car);
		Console.WriteLine(string.Format("car up {0}", car.transform.up));
		Console.WriteLine(string.Format("mill wheel angle {0:F1}", mill.transform.localEulerAngles.z));
	}

	// Four wheels, each a WheelCollider on its own object 0.6 above the ground: the front pair
	// steers, the rear pair drives and brakes.
	public static VehicleController MakeCar() {
		GameObject car = new GameObject("Car");
		VehicleController vehicle = car.AddComponent<VehicleController>();
		vehicle.NumWheels = 4;
		vehicle.EBrakePower = 500;
		vehicle.CenterOfMass = new Vector3(0, -0.3f, 0);
		vehicle.HasInAirControl = true;
		vehicle.InAirYawSpeed = 30;
		vehicle.InAirPitchSpeed = 20;
		vehicle.InAirRollSpeed = 10;
		vehicle.LimitHorizontalVelocity = true;
		vehicle.MaxHorizontalVelocity = 20;
		vehicle.rigidbody.velocity = new Vector3(30, -2, 40);
		for(int i = 0; i < 4; i++) {
			bool front = i < 2;
			WheelCollider collider = new GameObject("Wheel collider").AddComponent<WheelCollider>();
			collider.transform.position = new Vector3(i % 2 == 0 ? -0.8f : 0.8f, 0.6f, front ? 1.3f : -1.3f);
			collider.radius = 0.4f;
			collider.suspensionDistance = 0.3f;
			collider.rpm = 100;
			collider.isGrounded = true;
			WheelControl wheel = new WheelControl();
			wheel.Collider = collider;
			wheel.Transform = new GameObject("Wheel mesh").transform;
			wheel.HasSteering = front;
			wheel.SteerAngle = front ? 30 : 0;
			wheel.HasTorque = wheel.HasEBrake = !front;
			wheel.Torque = front ? 0 : 200;
			vehicle.Wheels.Add(wheel);
		}
		return vehicle;
	}

	public static void Send(string message, params GameObject[] objects) {
		foreach(GameObject gameObject in objects) {
			gameObject.SendMessage(message);
		}
	}

	public static void Frames(int count, params GameObject[] objects) {
		for(int i = 0; i < count; i++) {
			Send("FixedUpdate", objects);
			Send("Update", objects);
		}
	}

	static void PrintWheels(VehicleController car) {
		for(int i = 0; i < car.Wheels.Count; i++) {
			WheelControl wheel = car.Wheels[i];
			Console.WriteLine(string.Format("wheel {0}: motor torque {1:F1}, brake torque {2:F1}, steer angle {3:F1}, mesh at {4}, rotation {5:F1}",
				i + 1, wheel.Collider.motorTorque, wheel.Collider.brakeTorque, wheel.Collider.steerAngle, wheel.Transform.position, wheel.Rotation));
		}
	}
}
