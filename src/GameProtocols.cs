using UnityEngine;
using Foundation;
using GameKit;

/// GameProtocols
///
/// The game's protocols, with the members their callers use.

/// <summary>
/// Every game object. The protocols the code only declares and never calls through (the level
/// steps its objects through BLGameObject) carry no members.
/// </summary>
public interface GameObjectProtocol
{
}

/// <summary>
/// A movement (linear path or orbit) that drives a node.
/// </summary>
public interface MovementProtocol
{
	void update(float dt);
	void updateSystemPaused(float dt);
	void stop();
	void useRandomDirection();
}

/// <summary>
/// Anything that hurts the player; the contact methods return the nectar droplets the player loses.
/// </summary>
public interface EnemyProtocol
{
	uint contactPlayer();
	uint sensorContactPlayer();
	void visionContactPlayer();
}

/// <summary>
/// A projectile hits the player (returning the droplets lost) or any other object.
/// </summary>
public interface ProjectileProtocol
{
	uint contactPlayer();
	void contactGameObject(BLGameObject target);
}

/// <summary>
/// Damaged by the impulse the contact listener sums up over a physics step.
/// </summary>
public interface DestructableProtocol
{
	bool CanBeDamaged { get; }
	float AccumulatedImpulse { get; set; }
	void applyDamage();
}

public interface StructureProtocol
{
}

public interface PickupProtocol
{
}

public interface FlowerProtocol
{
}

/// <summary>
/// What a game message follows.
/// </summary>
public interface GameMessagePositionProtocol
{
	Vector2 position { get; }
}

/// <summary>
/// A sprite kept in step with its physics body, with the previous and smoothed poses the physics
/// system blends between.
/// </summary>
public interface PhysicsSystemSynchronisable
{
	Vector2 PreviousPosition { get; }
	float PreviousAngle { get; }
	void setPreviousPosition(Vector2 previousPosition, float previousAngle, Vector2 smoothedPosition, float smoothedAngle);
	void setSmoothedPosition(Vector2 smoothedPosition, float smoothedAngle);
	void synchronise();
	void synchroniseSmoothed();
}

/// <summary>
/// GameKitHelper's delegate.
/// </summary>
public interface GameKitHelperProtocol
{
	void onLocalPlayerAuthenticationChanged();
	void onScoreSubmitted(bool success, string category);
	void onScoreReceived(bool success, string category, GKScore score);
	void onScoresReceived(bool success, NSArray scores);
	void onAchievementReported(bool success, GKAchievement achievement);
	void onAchievementsLoaded(bool success, NSDictionary achievements);
	void onResetAchievements(bool success);
	void onGameCenterViewPresented(GKGameCenterViewController gameCenterViewController);
	void onGameCenterViewDismissed();
	void onLeaderboardViewDismissed();
	void onAchievementsViewDismissed();
}
