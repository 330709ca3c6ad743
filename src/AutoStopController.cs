/*
 * Each step sets the linear and angular velocity of every active, awake body in bodyList to zero,
 * and leaves inactive or sleeping bodies as they are.
 */
using UnityEngine;

public class AutoStopController : PhysicsSystemController
{
   public AutoStopController ()
   {
   }

   static private Vector2 zeroVec = Vector2.zero;
   ~AutoStopController ()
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
               body.SetLinearVelocity(zeroVec);
               body.SetAngularVelocity(0f);
            }
         }
      }
   }
}
