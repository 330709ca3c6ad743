/*
 * Tracks whether a sensor is active with a counter. Each activate adds one, deactivate subtracts
 * one but never goes below zero, reset clears it, and IsActive holds while the count is positive;
 * only the parameterless constructor links the binding back to the sensor.
 */
using Cocos2D;
using Foundation;

using UnityEngine;

public class GameSensor : NSObject
{
	protected PhysicsSystemBinding physicsSystemBinding_;
	protected uint activeSensorCount;
	
	public GameSensor(uint bindingType){
		physicsSystemBinding_ = new PhysicsSystemBinding();
		physicsSystemBinding_.type = bindingType;
	}
	
	public GameSensor(){
		physicsSystemBinding_ = new PhysicsSystemBinding();
		physicsSystemBinding_.gameObject = this;
		
		activeSensorCount = 0;
	}
	
	public PhysicsSystemBinding PhysicsSystemBinding
	{
		get{ return physicsSystemBinding_; }
	}
	
	public bool IsActive
	{
		get{ return activeSensorCount > 0; }
	}
	
	public void reset(){
		activeSensorCount = 0;
	}
	
	public void activate(){
		activeSensorCount++;
	}
	
	public void deactivate(){
		if(activeSensorCount > 0)
			activeSensorCount--;
	}
}
