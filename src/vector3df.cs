/// <summary>
/// A mutable 3D float vector. rotateYZBy turns Y and Z about center by degrees, converted to
/// radians; for example, 90° maps (0,1,0) to (0,0,1).
/// </summary>
public struct vector3df
{
		public float X, Y, Z;

		public vector3df (float x, float y, float z)
		{
				X = x;
				Y = y;
				Z = z;
		}

		internal void rotateYZBy (float degrees, vector3df center)
		{
				degrees *= 0.0174532925f;
				float cos = MathUtils.cosf (degrees);
				float sine = MathUtils.sinf (degrees);

				Z -= center.Z;
				Y -= center.Y;

				float oldY = Y;
				Y = (Y * cos) - (Z * sine);
				Z = (oldY * sine) + (Z * cos);

				Z += center.Z;
				Y += center.Y;
		}
}
