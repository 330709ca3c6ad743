using System;

/// <summary>
/// Runs an action on a fixed time step from frames of any length: each Update adds the frame's
/// time and runs the action once for every whole step gathered, keeping the rest for the next
/// frame. With a 1/60 s step, a 1/30 s frame runs it twice and a 1/120 s frame every other frame.
/// </summary>
public class CustomFixedUpdate
{
	readonly float interval;
	readonly Action action;
	float accumulated;

	public CustomFixedUpdate(float interval, Action action)
	{
		this.interval = interval;
		this.action = action;
	}

	public void Update(float deltaTime)
	{
		accumulated += deltaTime;
		while (accumulated >= interval)
		{
			accumulated -= interval;
			action();
		}
	}
}
