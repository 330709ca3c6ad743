/*
 * Each step pulls every active, awake body in bodyList toward the world origin, with a force equal
 * to gravity scale times gravityMagnitude times mass. Sleeping or inactive bodies are skipped.
 */
using UnityEngine;

public class GravityController : PhysicsSystemController
{
   public float gravityMagnitude;
   protected Vector2 gravityForce;
   
   public GravityController (float gravityMagnitude)
   {
      this.gravityMagnitude = gravityMagnitude;
      gravityForce.Set(0f, gravityMagnitude);
   }
   
   ~GravityController ()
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
               // Negating both coordinates points the angle at the origin, so a body at (3, 4) is
               // pulled along (-0.6, -0.8).
               float angle = MathUtils.atan2f(-body.GetPosition().y, -body.GetPosition().x);
               float force = body.GetGravityScale() * gravityMagnitude * body.GetMass();
               gravityForce.Set(force * Mathf.Cos(angle), force * Mathf.Sin(angle));
               body.ApplyForce(gravityForce, body.GetWorldCenter());
            }
         }
      }
   }
}
