/*
 * Turns fixture descriptions stored as dictionaries into Box2D fixtures on a body. Points and
 * sizes are read in pixels, scaled per axis, converted with PhysicsSystem.PIXELS_TO_PHYSICS, and
 * then moved by an optional b2Transform. The short overloads only fill in default scale and
 * material values and forward to the full-parameter versions. parseFixturesForBody walks an array
 * of descriptions, and parseFixtureForBody picks a shape parser from each description's "type"
 * key. Every shape parser builds its own definition and shape when given null, lets non-negative
 * "density", "friction" and "restitution" entries override the passed values, sets the collision
 * filter, and creates the fixture only when a body is given.
 */
using System;
using Foundation;

/// <summary>
/// Holds only constants and static methods, so nothing is kept between calls except the objects a
/// caller passes in.
/// </summary>
public class PhysicsUtils : Foundation.NSObject {
    public const float PHYSICS_UTILS_DEFAULT_SCALE = 1;
    /// <summary>
    /// Measured in physics units, because it is compared after conversion and transform; a chain
    /// whose last vertex ends within 0.01 of its first is closed into a loop.
    /// </summary>
    public const float PHYSICS_UTILS_CHAIN_AUTO_CLOSE_DISTANCE = 0.01f;
    public const int PHYSICS_UTILS_DEBUG = 0;
    // Handling shapes with no custom fixture definition (need to create one)
    public static void parseFixturesForBody(Box2D.Dynamics.b2Body body, Foundation.NSArray fixtures, Box2D.Common.b2Transform transform) {
        // The defaults used by every short overload are scale 1×1, density 1, friction 0.2,
        // restitution 0, group 0, category bit 1 and mask 0xFFFF, so the fixture collides with all
        // sixteen categories.
        PhysicsUtils.parseFixturesForBody(body, fixtures, transform, 1, 1, 1, 0.2f, 0, 0, 1, 0xFFFF);
    }
    
    /// <summary>
    /// A null fixtureDef is allowed; the type-specific parser then creates a fresh definition.
    /// </summary>
    public static Box2D.Dynamics.b2Fixture parseFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Common.b2Transform transform) {
        return PhysicsUtils.parseFixtureForBody(body, fixture, fixtureDef, transform, 1, 1, 1, 0.2f, 0, 0, 1, 0xFFFF);
    }
    
    /// <summary>
    /// Passing null for the shape makes the parser allocate its own; a caller-supplied shape is
    /// overwritten with the parsed geometry.
    /// </summary>
    public static Box2D.Dynamics.b2Fixture parseCircleFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2CircleShape circleShape, Box2D.Common.b2Transform transform) {
        return PhysicsUtils.parseCircleFixtureForBody(body, fixture, fixtureDef, circleShape, transform, 1, 1, 1, 0.2f, 0, 0, 1, 0xFFFF);
    }
    
    /// <summary>
    /// With more than two vertices this ends up creating a chain fixture and returning null.
    /// </summary>
    public static Box2D.Dynamics.b2Fixture parseEdgeShapeFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2EdgeShape edgeShape, Box2D.Common.b2Transform transform) {
        return PhysicsUtils.parseEdgeShapeFixtureForBody(body, fixture, fixtureDef, edgeShape, transform, 1, 1, 1, 0.2f, 0, 0, 1, 0xFFFF);
    }
    
    /// <summary>
    /// The polygon parser fills a fixed eight-slot array, so the description must list no more than
    /// eight vertices.
    /// </summary>
    public static Box2D.Dynamics.b2Fixture parsePolygonShapeFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2PolygonShape polygonShape, Box2D.Common.b2Transform transform) {
        return PhysicsUtils.parsePolygonShapeFixtureForBody(body, fixture, fixtureDef, polygonShape, transform, 1, 1, 1, 0.2f, 0, 0, 1, 0xFFFF);
    }
    
    /// <summary>
    /// The chain may be closed automatically if its last vertex lands on its first; see
    /// PHYSICS_UTILS_CHAIN_AUTO_CLOSE_DISTANCE.
    /// </summary>
    public static Box2D.Dynamics.b2Fixture parseChainShapeFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2ChainShape chainShape, Box2D.Common.b2Transform transform) {
        return PhysicsUtils.parseChainShapeFixtureForBody(body, fixture, fixtureDef, chainShape, transform, 1, 1, 1, 0.2f, 0, 0, 1, 0xFFFF);
    }
    
    /// <summary>
    /// Boxes are described by centre, width, height and rotation, not by vertex lists.
    /// </summary>
    public static Box2D.Dynamics.b2Fixture parseBoxFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2PolygonShape polygonShape, Box2D.Common.b2Transform transform) {
        return PhysicsUtils.parseBoxFixtureForBody(body, fixture, fixtureDef, polygonShape, transform, 1, 1, 1, 0.2f, 0, 0, 1, 0xFFFF);
    }
    
    
    // Handling shapes with no custom fixture definition (need to create one)
    public static void parseFixturesForBody(Box2D.Dynamics.b2Body body, Foundation.NSArray fixtures, Box2D.Common.b2Transform transform, float scaleX, float scaleY) {
        // Scale-only variant: the material and filter values stay at the same defaults as the
        // unscaled overloads.
        PhysicsUtils.parseFixturesForBody(body, fixtures, transform, scaleX, scaleY, 1, 0.2f, 0, 0, 1, 0xFFFF);
    }
    
    public static Box2D.Dynamics.b2Fixture parseFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Common.b2Transform transform, float scaleX, float scaleY) {
        return PhysicsUtils.parseFixtureForBody(body, fixture, fixtureDef, transform, scaleX, scaleY, 1, 0.2f, 0, 0, 1, 0xFFFF);
    }
    
    public static Box2D.Dynamics.b2Fixture parseCircleFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2CircleShape circleShape, Box2D.Common.b2Transform transform, float scaleX, float scaleY) {
        return PhysicsUtils.parseCircleFixtureForBody(body, fixture, fixtureDef, circleShape, transform, scaleX, scaleY, 1, 0.2f, 0, 0, 1, 0xFFFF);
    }
    
    public static Box2D.Dynamics.b2Fixture parseEdgeShapeFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2EdgeShape edgeShape, Box2D.Common.b2Transform transform, float scaleX, float scaleY) {
        return PhysicsUtils.parseEdgeShapeFixtureForBody(body, fixture, fixtureDef, edgeShape, transform, scaleX, scaleY, 1, 0.2f, 0, 0, 1, 0xFFFF);
    }
    
    public static Box2D.Dynamics.b2Fixture parsePolygonShapeFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2PolygonShape polygonShape, Box2D.Common.b2Transform transform, float scaleX, float scaleY) {
        return PhysicsUtils.parsePolygonShapeFixtureForBody(body, fixture, fixtureDef, polygonShape, transform, scaleX, scaleY, 1, 0.2f, 0, 0, 1, 0xFFFF);
    }
    
    public static Box2D.Dynamics.b2Fixture parseChainShapeFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2ChainShape chainShape, Box2D.Common.b2Transform transform, float scaleX, float scaleY) {
        return PhysicsUtils.parseChainShapeFixtureForBody(body, fixture, fixtureDef, chainShape, transform, scaleX, scaleY, 1, 0.2f, 0, 0, 1, 0xFFFF);
    }
    
    public static Box2D.Dynamics.b2Fixture parseBoxFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2PolygonShape polygonShape, Box2D.Common.b2Transform transform, float scaleX, float scaleY) {
        return PhysicsUtils.parseBoxFixtureForBody(body, fixture, fixtureDef, polygonShape, transform, scaleX, scaleY, 1, 0.2f, 0, 0, 1, 0xFFFF);
    }
    
    // Handling shapes with no custom fixture definition (need to create one)
    public static void parseFixturesForBody(Box2D.Dynamics.b2Body body, Foundation.NSArray fixtures, Box2D.Common.b2Transform transform, float density, float friction, float restitution, short group, UInt16 category, UInt16 mask) {
        // Material-only variant: scale is fixed at 1×1, so pixel values are converted unchanged.
        PhysicsUtils.parseFixturesForBody(body, fixtures, transform, 1, 1, density, friction, restitution, group, category, mask);
    }
    
    public static Box2D.Dynamics.b2Fixture parseFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Common.b2Transform transform, float density, float friction, float restitution, short group, UInt16 category, UInt16 mask) {
        return PhysicsUtils.parseFixtureForBody(body, fixture, fixtureDef, transform, 1, 1, density, friction, restitution, group, category, mask);
    }
    
    public static Box2D.Dynamics.b2Fixture parseCircleFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2CircleShape circleShape, Box2D.Common.b2Transform transform, float density, float friction, float restitution, short group, UInt16 category, UInt16 mask) {
        return PhysicsUtils.parseCircleFixtureForBody(body, fixture, fixtureDef, circleShape, transform, 1, 1, density, friction, restitution, group, category, mask);
    }
    
    public static Box2D.Dynamics.b2Fixture parseEdgeShapeFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2EdgeShape edgeShape, Box2D.Common.b2Transform transform, float density, float friction, float restitution, short group, UInt16 category, UInt16 mask) {
        return PhysicsUtils.parseEdgeShapeFixtureForBody(body, fixture, fixtureDef, edgeShape, transform, 1, 1, density, friction, restitution, group, category, mask);
    }
    
    public static Box2D.Dynamics.b2Fixture parsePolygonShapeFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2PolygonShape polygonShape, Box2D.Common.b2Transform transform, float density, float friction, float restitution, short group, UInt16 category, UInt16 mask) {
        return PhysicsUtils.parsePolygonShapeFixtureForBody(body, fixture, fixtureDef, polygonShape, transform, 1, 1, density, friction, restitution, group, category, mask);
    }
    
    public static Box2D.Dynamics.b2Fixture parseChainShapeFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2ChainShape chainShape, Box2D.Common.b2Transform transform, float density, float friction, float restitution, short group, UInt16 category, UInt16 mask) {
        return PhysicsUtils.parseChainShapeFixtureForBody(body, fixture, fixtureDef, chainShape, transform, 1, 1, density, friction, restitution, group, category, mask);
    }
    
    public static Box2D.Dynamics.b2Fixture parseBoxFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2PolygonShape polygonShape, Box2D.Common.b2Transform transform, float density, float friction, float restitution, short group, UInt16 category, UInt16 mask) {
        return PhysicsUtils.parseBoxFixtureForBody(body, fixture, fixtureDef, polygonShape, transform, 1, 1, density, friction, restitution, group, category, mask);
    }
    
    
    // Make it all work
    public static void parseFixturesForBody(Box2D.Dynamics.b2Body body, Foundation.NSArray fixtures, Box2D.Common.b2Transform transform, float scaleX, float scaleY, float density, float friction, float restitution, short group, UInt16 category, UInt16 mask) {
        // Each element is cast to NSDictionary and fixtureDef is passed as null, so every fixture
        // gets its own new definition and no settings carry over from one entry to the next; the
        // returned fixtures are not collected.
        foreach (Foundation.NSDictionary fixture in fixtures) {
            PhysicsUtils.parseFixtureForBody(body, fixture, null, transform, scaleX, scaleY, density, friction, restitution, group, category, mask);
        }
    }
    
    public static Box2D.Dynamics.b2Fixture parseFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Common.b2Transform transform, float scaleX, float scaleY, float density, float friction, float restitution, short group, UInt16 category, UInt16 mask) {
        // The "type" entry is read as an integer and cast straight to BeeLeaderShapeType, so the
        // stored numbers must match that enum's values.
        var type = (BeeLeaderShapeType) fixture.objectForKey("type").intValue();
        switch(type) {
        default:
            // An unrecognised type only logs a warning; control then falls out of the switch and
            // the method returns null without touching the body.
            Cocos2D.ccMacros.CCLOGWARN("PhysicsUtils unknown/unsupported fixture geometry type %i!", new object[] { type });
            break;
        
        case BeeLeaderShapeType.shape_circle:
            // Each case passes a null shape, so the chosen parser always builds its own shape
            // object.
            return PhysicsUtils.parseCircleFixtureForBody(body, fixture, fixtureDef, null, transform, scaleX, scaleY, density, friction, restitution, group, category, mask);
            
        case BeeLeaderShapeType.shape_edge:
            // Edge descriptions with more than two vertices are rerouted to the chain parser
            // inside this call, and null comes back even though a fixture was created.
            return PhysicsUtils.parseEdgeShapeFixtureForBody(body, fixture, fixtureDef, null, transform, scaleX, scaleY, density, friction, restitution, group, category, mask);
            
        case BeeLeaderShapeType.shape_polygon:
            return PhysicsUtils.parsePolygonShapeFixtureForBody(body, fixture, fixtureDef, null, transform, scaleX, scaleY, density, friction, restitution, group, category, mask);
            
        case BeeLeaderShapeType.shape_chain:
            return PhysicsUtils.parseChainShapeFixtureForBody(body, fixture, fixtureDef, null, transform, scaleX, scaleY, density, friction, restitution, group, category, mask);
            
        case BeeLeaderShapeType.shape_box:
            return PhysicsUtils.parseBoxFixtureForBody(body, fixture, fixtureDef, null, transform, scaleX, scaleY, density, friction, restitution, group, category, mask);
        }
        
        
        // Reached only from the default case.
        return null;
    }
    
    public static Box2D.Dynamics.b2Fixture parseCircleFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2CircleShape circleShape, Box2D.Common.b2Transform transform, float scaleX, float scaleY, float density, float friction, float restitution, short group, UInt16 category, UInt16 mask) {
        // Both fallback objects are allocated on every call but are used only when the matching
        // argument is null.
        var _fixtureDef = new Box2D.Dynamics.b2FixtureDef();
        var _circleShape = new Box2D.Collision.b2CircleShape();
        if (fixtureDef == null)
            fixtureDef = _fixtureDef;
        if (circleShape == null)
            circleShape = _circleShape;
        
        // A circle cannot stretch, so unequal scales are averaged into one radius factor; for
        // example scaleX 2 and scaleY 1 give 1.5, while equal scales use scaleX as is.
        float scale = scaleX;
        if (UnityEngine.Mathf.Abs(scaleX - scaleY) > 0.00001f)
            scale = 0.5f * (scaleX + scaleY);
        
        // "centre" is a point string in the "{x, y}" form that CGPointFromString parses.
        var point = UIKit.UIGeometry.CGPointFromString((string) fixture.objectForKey("centre"));
        
        // The centre is scaled per axis, unlike the radius, which uses the single averaged factor.
        point.x *= scaleX;
        point.y *= scaleY;
        
        var p = new UnityEngine.Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(point.x), PhysicsSystem.PIXELS_TO_PHYSICS(point.y));
        
        // The radius is converted from pixels first and then scaled; a 10-pixel radius with scales
        // 2 and 1 becomes PIXELS_TO_PHYSICS(10) × 1.5.
        float radius = PhysicsSystem.PIXELS_TO_PHYSICS(fixture.objectForKey("radius").floatValue());
        radius *= scale;
        
        // A dictionary value replaces the parameter only if the key exists and the value is zero
        // or more; for example "density" = -1 keeps the passed density of 1, while 0 sets it to 0.
        if (fixture.objectForKey("density") != null) {
            float value = fixture.objectForKey("density").floatValue();
            if (value >= 0) {
                density = value;
            }
        }
        
        if (fixture.objectForKey("friction") != null) {
            float value = fixture.objectForKey("friction").floatValue();
            if (value >= 0) {
                friction = value;
            }
        }
        
        if (fixture.objectForKey("restitution") != null) {
            float value = fixture.objectForKey("restitution").floatValue();
            if (value >= 0) {
                restitution = value;
            }
        }
        
        // The sensor flag starts from the definition's current value, so a caller-supplied
        // definition keeps its flag unless the dictionary has an "is_sensor" entry.
        bool isSensor = fixtureDef.isSensor;
        if (fixture.objectForKey("is_sensor") != null) {
            isSensor = fixture.objectForKey("is_sensor").boolValue() ? true : false;
        }
        
        circleShape.m_radius = radius;
        // The transform is applied after pixel conversion, so its translation must already be in
        // physics units.
        if (transform != null)
            p = Box2D.Common.b2Math.b2Mul(transform, p);
        circleShape.m_p = p;
        
        // All fields are written onto fixtureDef, so a definition passed in by the caller is
        // changed by this call.
        fixtureDef.shape = circleShape;
        fixtureDef.density = density;
        fixtureDef.friction = friction;
        fixtureDef.restitution = restitution;
        fixtureDef.isSensor = isSensor;
        // Filter data always comes from the parameters; the dictionary cannot override group,
        // category or mask.
        fixtureDef.filter.groupIndex = group;
        fixtureDef.filter.categoryBits = category;
        fixtureDef.filter.maskBits = mask;
        
        Box2D.Dynamics.b2Fixture _fixture = null;
        // With a null body the definition and shape are still fully set up, but no fixture is
        // created and null is returned.
        if (body != null) {
            _fixture = body.CreateFixture(fixtureDef);
        }
        
        return _fixture;
    }
    
    public static Box2D.Dynamics.b2Fixture parseEdgeShapeFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2EdgeShape edgeShape, Box2D.Common.b2Transform transform, float scaleX, float scaleY, float density, float friction, float restitution, short group, UInt16 category, UInt16 mask) {
        // The "vertices" entry must be an array of point strings; the count decides between an
        // edge and a chain.
        var vertices = (Foundation.NSArray) fixture.objectForKey("vertices");
        var count = vertices.count();
        // Three or more points cannot form one edge, so the whole description, including the
        // caller's fixtureDef, is handed to the chain parser.
        if (count > 2) {
            // More than 2 vertices implies a chain shape where the first vertex is doubled (when closed)
            PhysicsUtils.parseChainShapeFixtureForBody(body, fixture, fixtureDef, null, transform, scaleX, scaleY, density, friction, restitution, group, category, mask);
            return null;
        }
        
        var _fixtureDef = new Box2D.Dynamics.b2FixtureDef();
        var _edgeShape = new Box2D.Collision.b2EdgeShape();
        if (fixtureDef == null)
            fixtureDef = _fixtureDef;
        if (edgeShape == null)
            edgeShape = _edgeShape;
        
        if (fixture.objectForKey("density") != null) {
            float value = fixture.objectForKey("density").floatValue();
            if (value >= 0) {
                density = value;
            }
        }
        
        if (fixture.objectForKey("friction") != null) {
            float value = fixture.objectForKey("friction").floatValue();
            if (value >= 0) {
                friction = value;
            }
        }
        
        if (fixture.objectForKey("restitution") != null) {
            float value = fixture.objectForKey("restitution").floatValue();
            if (value >= 0) {
                restitution = value;
            }
        }
        
        bool isSensor = fixtureDef.isSensor;
        if (fixture.objectForKey("is_sensor") != null) {
            isSensor = fixture.objectForKey("is_sensor").boolValue() ? true : false;
        }
        
        // Only the first two entries are read; each one is scaled, converted to physics units, and
        // then transformed below.
        var point = UIKit.UIGeometry.CGPointFromString((string) vertices.objectAtIndex(0));
        point.x *= scaleX;
        point.y *= scaleY;
        var v1 = new UnityEngine.Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(point.x), PhysicsSystem.PIXELS_TO_PHYSICS(point.y));
        
        point = UIKit.UIGeometry.CGPointFromString((string) vertices.objectAtIndex(1));
        point.x *= scaleX;
        point.y *= scaleY;
        var v2 = new UnityEngine.Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(point.x), PhysicsSystem.PIXELS_TO_PHYSICS(point.y));
            
        // Both endpoints go through the same transform so the edge keeps its length and
        // orientation relative to the body.
        if (transform != null) {
            v1 = Box2D.Common.b2Math.b2Mul(transform, v1);
            v2 = Box2D.Common.b2Math.b2Mul(transform, v2);
        }
        
        // The edge shape is set from the two transformed endpoints.
        edgeShape.Set(v1, v2);
        
        fixtureDef.shape = edgeShape;
        fixtureDef.density = density;
        fixtureDef.friction = friction;
        fixtureDef.restitution = restitution;
        fixtureDef.isSensor = isSensor;
        fixtureDef.filter.groupIndex = group;
        fixtureDef.filter.categoryBits = category;
        fixtureDef.filter.maskBits = mask;
        
        Box2D.Dynamics.b2Fixture _fixture = null;
        if (body != null) {
            _fixture = body.CreateFixture(fixtureDef);
        }
        
        return _fixture;
    }
    
    public static Box2D.Dynamics.b2Fixture parsePolygonShapeFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2PolygonShape polygonShape, Box2D.Common.b2Transform transform, float scaleX, float scaleY, float density, float friction, float restitution, short group, UInt16 category, UInt16 mask) {
        var _fixtureDef = new Box2D.Dynamics.b2FixtureDef();
        var _polygonShape = new Box2D.Collision.b2PolygonShape();
        if (fixtureDef == null)
            fixtureDef = _fixtureDef;
        if (polygonShape == null)
            polygonShape = _polygonShape;
        
        var vertices = (Foundation.NSArray) fixture.objectForKey("vertices");
        
        if (fixture.objectForKey("density") != null) {
            float value = fixture.objectForKey("density").floatValue();
            if (value >= 0) {
                density = value;
            }
        }
        
        if (fixture.objectForKey("friction") != null) {
            float value = fixture.objectForKey("friction").floatValue();
            if (value >= 0) {
                friction = value;
            }
        }
        
        if (fixture.objectForKey("restitution") != null) {
            float value = fixture.objectForKey("restitution").floatValue();
            if (value >= 0) {
                restitution = value;
            }
        }
        
        bool isSensor = fixtureDef.isSensor;
        if (fixture.objectForKey("is_sensor") != null) {
            isSensor = fixture.objectForKey("is_sensor").boolValue() ? true : false;
        }
        
        var count = vertices.count();
        
        // Eight slots, so at most eight vertices can be placed; only the first count entries are
        // filled and used.
        var _vertices = new UnityEngine.Vector2[8];
        for(int i = 0; i < count; ++i) {
            var point = UIKit.UIGeometry.CGPointFromString((string) vertices.objectAtIndex(i));
            point.x *= scaleX;
            point.y *= scaleY;
            // Same order as the other parsers: scale per axis, convert to physics units, then
            // transform each vertex.
            _vertices[i].Set(PhysicsSystem.PIXELS_TO_PHYSICS(point.x), PhysicsSystem.PIXELS_TO_PHYSICS(point.y));
            
            if (transform != null)
                _vertices[i] = Box2D.Common.b2Math.b2Mul(transform, _vertices[i]);
        }
        
        // Only the first count vertices are handed to Set, so the unused slots of the array have
        // no effect.
        polygonShape.Set(_vertices, count);
        
        fixtureDef.shape = polygonShape;
        fixtureDef.density = density;
        fixtureDef.friction = friction;
        fixtureDef.restitution = restitution;
        fixtureDef.isSensor = isSensor;
        fixtureDef.filter.groupIndex = group;
        fixtureDef.filter.categoryBits = category;
        fixtureDef.filter.maskBits = mask;
        
        Box2D.Dynamics.b2Fixture _fixture = null;
        if (body != null) {
            _fixture = body.CreateFixture(fixtureDef);
        }
        
        return _fixture;
    }
    
    public static Box2D.Dynamics.b2Fixture parseChainShapeFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2ChainShape chainShape, Box2D.Common.b2Transform transform, float scaleX, float scaleY, float density, float friction, float restitution, short group, UInt16 category, UInt16 mask) {
        var _fixtureDef = new Box2D.Dynamics.b2FixtureDef();
        var _chainShape = new Box2D.Collision.b2ChainShape();
        if (fixtureDef == null)
            fixtureDef = _fixtureDef;
        if (chainShape == null)
            chainShape = _chainShape;
        
        var vertices = (Foundation.NSArray) fixture.objectForKey("vertices");
        // "loop" defaults to false when absent, but the auto-close check below can still turn it
        // on.
        var loop = false;
        if (fixture.objectForKey("loop") != null) {
            loop = fixture.objectForKey("loop").boolValue() ? true : false;
        }
        
        if (fixture.objectForKey("density") != null) {
            float value = fixture.objectForKey("density").floatValue();
            if (value >= 0) {
                density = value;
            }
        }
        
        if (fixture.objectForKey("friction") != null) {
            float value = fixture.objectForKey("friction").floatValue();
            if (value >= 0) {
                friction = value;
            }
        }
        
        if (fixture.objectForKey("restitution") != null) {
            float value = fixture.objectForKey("restitution").floatValue();
            if (value >= 0) {
                restitution = value;
            }
        }
        
        bool isSensor = fixtureDef.isSensor;
        if (fixture.objectForKey("is_sensor") != null) {
            isSensor = fixture.objectForKey("is_sensor").boolValue() ? true : false;
        }
        
        var count = vertices.count();
        
        // Sized exactly to the vertex count, so CreateLoop and CreateChain get no unused slots
        // unless the auto-close step shortens count.
        var _vertices = new UnityEngine.Vector2[count];
        for(int i = 0; i < count; ++i) {
            // Each element's string form is parsed as a point.
            var point = UIKit.UIGeometry.CGPointFromString(vertices[i].ToString());
            point.x *= scaleX;
            point.y *= scaleY;
            _vertices[i].Set(PhysicsSystem.PIXELS_TO_PHYSICS(point.x), PhysicsSystem.PIXELS_TO_PHYSICS(point.y));
            
            if (transform != null)
                _vertices[i] = Box2D.Common.b2Math.b2Mul(transform, _vertices[i]);
        }
        
        // The check runs on final physics-space coordinates and needs at least one vertex; for
        // example a first vertex of (0, 0) and a last of (0.005, 0) give a distance of 0.005,
        // which is within 0.01.
        var delta = _vertices[count-1] - _vertices[0];
        if (delta.magnitude <= PHYSICS_UTILS_CHAIN_AUTO_CLOSE_DISTANCE) {
            // If the last coordinate is close to the first, then remove it and create a looped chain shape as a result
            loop = true;
            // Dropping the duplicate end point leaves the array unchanged but passes one fewer
            // vertex, so CreateLoop joins the last kept point back to the first.
            --count;
        }
        
        // A loop is built when the dictionary asked for one or when the endpoints nearly meet; a
        // "loop" of true with distinct endpoints keeps every vertex and closes back to the first.
        if (loop)
            chainShape.CreateLoop(_vertices, count);
        else
            chainShape.CreateChain(_vertices, count);
        
        fixtureDef.shape = chainShape;
        fixtureDef.density = density;
        fixtureDef.friction = friction;
        fixtureDef.restitution = restitution;
        fixtureDef.isSensor = isSensor;
        fixtureDef.filter.groupIndex = group;
        fixtureDef.filter.categoryBits = category;
        fixtureDef.filter.maskBits = mask;
        
        Box2D.Dynamics.b2Fixture _fixture = null;
        if (body != null) {
            _fixture = body.CreateFixture(fixtureDef);
        }
        
        _vertices = null;
        
        return _fixture;
    }
    
    public static Box2D.Dynamics.b2Fixture parseBoxFixtureForBody(Box2D.Dynamics.b2Body body, Foundation.NSDictionary fixture, Box2D.Dynamics.b2FixtureDef fixtureDef, Box2D.Collision.b2PolygonShape polygonShape, Box2D.Common.b2Transform transform, float scaleX, float scaleY, float density, float friction, float restitution, short group, UInt16 category, UInt16 mask) {
        var _fixtureDef = new Box2D.Dynamics.b2FixtureDef();
        var _polygonShape = new Box2D.Collision.b2PolygonShape();
        if (fixtureDef == null)
            fixtureDef = _fixtureDef;
        if (polygonShape == null)
            polygonShape = _polygonShape;
        
        // The box centre is scaled and converted like the circle centre, and width and height are
        // each scaled on their own axis.
        var point = UIKit.UIGeometry.CGPointFromString((string) fixture.objectForKey("centre"));
        point.x *= scaleX;
        point.y *= scaleY;
        var p = new UnityEngine.Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(point.x), PhysicsSystem.PIXELS_TO_PHYSICS(point.y));
        // Width and height are full extents in pixels; for example a width of 40 with scaleX 2
        // becomes PIXELS_TO_PHYSICS(40) × 2 before halving.
        float width = PhysicsSystem.PIXELS_TO_PHYSICS(fixture.objectForKey("width").floatValue());
        float height = PhysicsSystem.PIXELS_TO_PHYSICS(fixture.objectForKey("height").floatValue());
        width *= scaleX;
        height *= scaleY;
        // "rotation" is read in degrees and converted to the radians Box2D expects.
        float rotation = Cocos2D.ccMacros.CC_DEGREES_TO_RADIANS(fixture.objectForKey("rotation").floatValue());
        
        if (fixture.objectForKey("density") != null) {
            float value = fixture.objectForKey("density").floatValue();
            if (value >= 0) {
                density = value;
            }
        }
        
        if (fixture.objectForKey("friction") != null) {
            float value = fixture.objectForKey("friction").floatValue();
            if (value >= 0) {
                friction = value;
            }
        }
        
        if (fixture.objectForKey("restitution") != null) {
            float value = fixture.objectForKey("restitution").floatValue();
            if (value >= 0) {
                restitution = value;
            }
        }
        
        bool isSensor = fixtureDef.isSensor;
        if (fixture.objectForKey("is_sensor") != null) {
            isSensor = fixture.objectForKey("is_sensor").boolValue() ? true : false;
        }
        
        // The transform moves the centre and adds its own angle, so the box turns along with the
        // transform rather than only shifting.
        if (transform != null) {
            p = Box2D.Common.b2Math.b2Mul(transform, p);
            rotation += transform.q.GetAngle();
        }
        
        // SetAsBox takes half-extents, hence the 0.5 factors, and places the box at the
        // transformed centre with the combined angle.
        polygonShape.SetAsBox(0.5f * width, 0.5f * height, p, rotation);
                
        fixtureDef.shape = polygonShape;
        fixtureDef.density = density;
        fixtureDef.friction = friction;
        fixtureDef.restitution = restitution;
        fixtureDef.isSensor = isSensor;
        fixtureDef.filter.groupIndex = group;
        fixtureDef.filter.categoryBits = category;
        fixtureDef.filter.maskBits = mask;
        
        Box2D.Dynamics.b2Fixture _fixture = null;
        if (body != null) {
            _fixture = body.CreateFixture(fixtureDef);
        }
        
        return _fixture;
    }
}
