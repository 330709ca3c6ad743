using System.Collections.Generic;
using Box2D.Collision;
using Box2D.Dynamics;
using Foundation;
using UnityEngine;
using Xunit;

/// <summary>Small rules the game rests on: random bounds, string cuts, stamina and ray casts.</summary>
public class RuleTests
{
	[Fact]
	public void RandomCountsIncludeTheirBound()
	{
		HashSet<uint> drawn = new HashSet<uint>();
		for (int i = 0; i < 200; i++)
			drawn.Add(MathUtils.MBRANDOM_0_N(2));
		Assert.Equal(new HashSet<uint> { 0, 1, 2 }, drawn);
	}

	[Fact]
	public void SubstringToTheLastIndexDropsTheLastCharacter()
	{
		Assert.Equal("ab", "abc".substringToIndex(2));
		Assert.Equal("abc", "abc".substringToIndex(3));
	}

	[Fact]
	public void APathLosesOnlyItsLastNameAndAMissingStringIsNotFound()
	{
		Assert.Equal("menu", "menu/menu".stringByDeletingLastPathComponent());
		Assert.Equal((uint)NSObjCRuntime.NSNotFound, "abc".rangeOfString(" ").location);
	}

	[Fact]
	public void AnObjectIsOfItsBaseKindAndAStringWithCapacityStartsEmpty()
	{
		Assert.True(new NSError().isKindOfClass(typeof(NSObject)));
		Assert.Equal("", NSString.stringWithCapacity(8));
	}

	[Fact]
	public void StaminaDrawsItsFirstPeriodSoAnActiveStartKeepsGoing()
	{
		Stamina stamina = new Stamina(2.0f, 1.0f, true);
		Assert.Equal(2.0f, stamina.stamina);
		stamina.update(1.0f / 60.0f);
		Assert.True(stamina.active);
	}

	[Fact]
	public void TheClosestRayHitSkipsASensorInFront()
	{
		b2World world = new b2World(Vector2.zero);
		// Bodies are listed newest first, so the ray meets the wall before the sensor in front of it.
		b2Fixture sensor = Box(world, 2, true);
		b2Fixture wall = Box(world, 5, false);
		LevelRayCastClosest ray = new LevelRayCastClosest();
		world.RayCast(ray, Vector2.zero, new Vector2(10, 0));
		Assert.Same(wall, ray.m_fixture);
		ray.reset();
		ray.m_findsensors = true;
		world.RayCast(ray, Vector2.zero, new Vector2(10, 0));
		Assert.Same(sensor, ray.m_fixture);
	}

	static b2Fixture Box(b2World world, float x, bool sensor)
	{
		b2BodyDef bodyDef = new b2BodyDef();
		bodyDef.position.Set(x, 0);
		b2PolygonShape shape = new b2PolygonShape();
		shape.SetAsBox(0.5f, 0.5f, Vector2.zero, 0);
		b2FixtureDef fixtureDef = new b2FixtureDef();
		fixtureDef.shape = shape;
		fixtureDef.isSensor = sensor;
		return world.CreateBody(bodyDef).CreateFixture(fixtureDef);
	}
}
