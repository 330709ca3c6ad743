/*
 * Each step pushes every active, awake body in bodyList straight away from the world origin, with
 * a force equal to gravity scale times antiGravityMagnitude times mass. Bodies that are asleep or
 * inactive are skipped.
 */
using UnityEngine;

public class AntiGravityController : PhysicsSystemController
{
   public float antiGravityMagnitude;
   protected Vector2 antiGravityForce;
   
   public AntiGravityController (float antiGravityMagnitude)
   {
      this.antiGravityMagnitude = antiGravityMagnitude;
      antiGravityForce.Set(0f, antiGravityMagnitude);
   }
   
   ~AntiGravityController ()
   {
   }

   public override void step (float dt)
   {
      if (hasBodies)
      {
         // each body is a singular body
		   foreach (Box2D.Dynamics.b2Body body in bodyList)
		   {
            if (body.IsActive() && body.IsAwake())
            {
               float angle = MathUtils.atan2f(body.GetPosition().y, body.GetPosition().x);
               float force = body.GetGravityScale() * antiGravityMagnitude * body.GetMass();
               // Example: a body at (3, 4) with mass 2, gravity scale 1 and magnitude 10 gets a
               // force of 20 along (0.6, 0.8), which is (12, 16).
               antiGravityForce.Set(force * Mathf.Cos(angle), force * Mathf.Sin(angle));
               body.ApplyForce(antiGravityForce, body.GetWorldCenter());
            }
         }
      }
   }
}
