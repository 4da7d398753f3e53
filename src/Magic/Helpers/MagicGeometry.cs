/*
 * Stateless math helpers for Unity: rotation, scaling and easing of vectors, angle clamping and
 * conversion, NaN and infinity checks, collider centers and overlap estimates, point-in-rectangle
 * tests, nearest and farthest index searches, segment projection and intersection, and
 * world-to-canvas mapping. No state is shared, so calls can come in any order. Some helpers build
 * on others: CollideWith uses GetCenter and isInsideBox, which passes three corners to
 * isInsideSquareV2. RotateInDirection goes through Vector2FromAngle, and the segment projections
 * derive slope from AngleFromVector2.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Magic.Helpers
{
	public static class MagicGeometry
	{
		/// <summary>
		/// Euler angles are in degrees and are applied as one rotation about the origin.
		/// </summary>
		public static Vector3 Rotate(Vector3 point, Vector3 rotation)
		{
			return Quaternion.Euler(rotation) * point;
		}

		/// <summary>
		/// Moves the point into pivot-relative space, rotates it there and moves it back, so the
		/// pivot itself never moves.
		/// </summary>
		public static Vector3 Rotate(Vector3 point, Vector3 angle, Vector3 pivot)
		{
			Vector3 fromPivot = point - pivot;
			fromPivot = Quaternion.Euler(angle) * fromPivot;
			point = fromPivot + pivot;
			return point;
		}
		
		/// <summary>
		/// Same as the pivot overload, but the rotation is only about the z axis, which suits 2D
		/// points in the xy plane.
		/// </summary>
		public static Vector3 Rotate(Vector3 point, float angle, Vector3 pivot)
		{
			Vector3 fromPivot = point - pivot;
			fromPivot = Quaternion.Euler(0, 0, angle) * fromPivot;
			point = fromPivot + pivot;
			return point;
		}

		public static Vector3 ToVector3(this Vector2 v)
		{
			return new Vector3(v.x, v.y, 0f);
		}

		/// <summary>
		/// The Vector2 is widened to a Vector3 with z = 0 for the quaternion product, and the
		/// result's z is dropped on return.
		/// </summary>
		public static Vector2 Rotate(this Vector2 point, float rotation)
		{
			return Quaternion.Euler(0, 0, rotation) * point;
		}

		/// <summary>
		/// Mathf.SmoothStep clamps speed to [0,1], so speed 0 gives me and speed 1 gives to for
		/// each axis.
		/// </summary>
		public static Vector3 SmoothStep(this Vector3 me, Vector3 to, float speed)
		{
			return new Vector3(Mathf.SmoothStep(me.x, to.x, speed), Mathf.SmoothStep(me.y, to.y, speed), Mathf.SmoothStep(me.z, to.z, speed));
		}

		public static Vector3 SmoothStep2(this Vector3 me, Vector3 to, float speed)
		{
			// The factor is eased once here and then eased again inside each component call, so
			// the motion starts and ends more gently than SmoothStep.
			var val = Mathf.SmoothStep(0f, 1f, speed);
			return new Vector3(Mathf.SmoothStep(me.x, to.x, val), Mathf.SmoothStep(me.y, to.y, val), Mathf.SmoothStep(me.z, to.z, val));
		}
		
		public static Vector2 Rotate(Vector2 point, float angle, Vector2 pivot)
		{
			Vector2 fromPivot = point - pivot;
			fromPivot = Quaternion.Euler(0, 0, angle) * fromPivot;
			point = fromPivot + pivot;
			return point;
		}
		
		/// <summary>
		/// Per-axis scaling about the pivot; scale (2,1) doubles only horizontal distance from the
		/// pivot.
		/// </summary>
		public static Vector2 Scale(Vector2 point, Vector2 scale, Vector2 pivot)
		{
			Vector2 fromPivot = point - pivot;
			fromPivot = new Vector2(fromPivot.x * scale.x, fromPivot.y * scale.y);
			return fromPivot + pivot;
		}
		
		/// <summary>
		/// Uniform scaling about the pivot, e.g. point (3,1), pivot (1,1), scale 2 gives (5,1).
		/// </summary>
		public static Vector2 HomoteticScale(Vector2 point, float scale, Vector2 pivot)
		{
			Vector2 fromPivot = point - pivot;
			fromPivot *= scale;
			return fromPivot + pivot;
		}
		
		/// <summary>
		/// Keeps the sign and caps the magnitude at |maxAngle|, e.g. angle -50 with maxAngle 30
		/// gives -30.
		/// </summary>
		public static float ClampAngle180(float angle, float maxAngle)
		{
			float newAngle = angle;
			maxAngle = Mathf.Abs(maxAngle);
			if (newAngle >= 0)
			{
				newAngle = Mathf.Min(newAngle, maxAngle);
			}
			else
			{
				newAngle = -Mathf.Min(Mathf.Abs(angle), maxAngle);
			}

			return newAngle;
		}

		/// <summary>
		/// Angles above 180 count as negative offsets from 360. E.g. maxAngle 20: 300 gives 360 -
		/// min(60,20) = 340, 350 stays 350, 40 gives 20.
		/// </summary>
		public static float ClampAngle360(float angle, float maxAngle)
		{
			float newAngle = angle;

			if (newAngle > 180)
			{
				newAngle = 360 - Mathf.Min(360 - newAngle, maxAngle);
			}
			else
			{
				newAngle = Mathf.Min(newAngle, maxAngle);
			}
		
			return newAngle;
		}
		
		public static Vector3 MultiplyCoordinates(this Vector3 me, Vector3 factor)
		{
			return new Vector3(me.x * factor.x, me.y * factor.y, me.z * factor.z);
		}

		/// <summary>
		/// Averages the points; a null or empty input gives (0,0). Points (0,0) and (2,4) give
		/// (1,2).
		/// </summary>
		public static Vector2 GetCenterOf(IEnumerable<Vector2> allPoints)
		{
			var center = (Vector2)Vector3.zero;

			// Count() enumerates the sequence, and the loop and the division enumerate it again,
			// so a lazy sequence is evaluated more than once.
			if (allPoints == null || allPoints.Count() <= 0)
			{
				return center;
			}

			foreach (Vector2 p in allPoints)
			{
				center += p;
			}
			center /= allPoints.Count();

			return center;
		}

		public static bool IsValid(this Vector2 me)
		{
			// Checks only NaN; infinite components still pass, unlike the Vector3 overload.
			return !float.IsNaN(me.x) && !float.IsNaN(me.y);
		}

		public static bool IsValid(this Vector3 me)
		{
			return !float.IsNaN(me.x) && !float.IsNaN(me.y) && !float.IsNaN(me.z) && !float.IsInfinity(me.x) && !float.IsInfinity(me.y) && !float.IsInfinity(me.z);
		}
		
		/// <summary>
		/// Replaces infinite components with 0 and leaves NaN components as they are.
		/// </summary>
		public static Vector3 NoInfinity(this Vector3 me)
		{
			Vector3 noInf = me;
			if (float.IsInfinity(me.x))
			{
				noInf.x = 0;
			}
			
			if (float.IsInfinity(me.y))
			{
				noInf.y = 0;
			}

			if (float.IsInfinity(me.z))
			{
				noInf.z = 0;
			}
			
			return noInf;
		}

		public static Vector2 NoInfinity(this Vector2 me)
		{
			Vector2 noInf = me;
			if (float.IsInfinity(me.x))
			{
				noInf.x = 0f;
			}
			
			if (float.IsInfinity(me.y))
			{
				noInf.y = 0f;
			}
			
			return noInf;
		}

		public static Vector2 GetCenter(this CircleCollider2D col)
		{
			// The UnityEngine.Object bool conversion also treats a destroyed collider as false.
			if (!col || !col.transform)
			{
				return Vector2.zero;
			}

			// The offset is rotated into world orientation first and then scaled per axis by
			// lossyScale before being added to the position.
			Vector2 centerOfCollider = col.transform.rotation * col.offset;
			centerOfCollider.Scale(col.transform.lossyScale);
			var centerOfCircle_E = (Vector2)col.transform.position + centerOfCollider;
			return centerOfCircle_E;
		}
		
		public static Vector2 GetCenter(this Collider2D col)
		{
			// Circle and box colliders use their own overloads; any other collider type falls back
			// to the centre of its axis-aligned bounds.
			if (col is CircleCollider2D)
			{
				return ((CircleCollider2D) col).GetCenter();
			}
			if (col is BoxCollider2D)
			{
				return ((BoxCollider2D) col).GetCenter();
			}

			return col.bounds.center;
		}

		public static float GetRadius(this CircleCollider2D col)
		{
			if (!col || !col.transform)
			{
				return 0f;
			}

			// The radius is scaled by the y component of lossyScale only.
			return (col.radius*col.transform.lossyScale.y);
		}

		/// <summary>
		/// Circles give their scaled radius, while any other collider gives the full width of its
		/// bounds rather than half of it.
		/// </summary>
		public static float GetRange(this Collider2D col)
		{
			if (!col || !col.transform)
			{
				return 0f;
			}
			
			if (col is CircleCollider2D)
			{
				return ((CircleCollider2D) col).GetRadius();
			}

			return col.bounds.size.x;
		}
		
		public static Vector2 GetCenter(this BoxCollider2D col)
		{
			return col.bounds.center;
		}

		/// <summary>
		/// Approximates overlap using this collider's axis-aligned bounds. Other colliders that are
		/// neither circles nor boxes always report false.
		/// </summary>
		public static bool CollideWith(this Collider2D me, Collider2D otherCol)
		{
			if (!otherCol || !me)
			{
				return false;
			}

			bool collide = false;
			if (otherCol is CircleCollider2D) {
				CircleCollider2D circle = (CircleCollider2D) otherCol;
				
				Vector2 centerOfCircle_E = circle.GetCenter ();
				float radiusOfCircle_E = circle.radius * circle.transform.lossyScale.y;

				// The point of this bounds nearest to the circle centre lies within the radius
				// exactly when the box and circle touch, so squared values can be compared without
				// a square root.
				Vector2 closestPointOfSquare_E = me.bounds.ClosestPoint(centerOfCircle_E);
           
				float differenceBetweenSquareAndCircle = (closestPointOfSquare_E - centerOfCircle_E).sqrMagnitude;
				collide =  differenceBetweenSquareAndCircle <= (radiusOfCircle_E * radiusOfCircle_E);
			}
			else if (otherCol is BoxCollider2D) {
				BoxCollider2D box = (BoxCollider2D) otherCol;

				Vector2 centerOfBox = box.GetCenter ();
				// The point of this bounds nearest to the other box's centre is then tested
				// against that box's rotated rectangle.
				Vector2 closestPointOfSquare_E = me.bounds.ClosestPoint(centerOfBox);
				collide = isInsideBox (box, closestPointOfSquare_E);
			}
			
			return collide;
		}
		
		public static bool isInsideBox(this BoxCollider2D box, Vector2 toTest) {
			// This is the corner at +up and +right from the centre. The half sizes come from the
			// collider size and scale while the directions follow the box rotation.
			var halfSize = Vector2.Scale(box.size, box.transform.lossyScale) * 0.5f;
			var pointOfInterest = box.GetCenter() + (Vector2) box.transform.up * halfSize.y + (Vector2) box.transform.right * halfSize.x;

			// squareA is the top-left corner and squareC the bottom-right, so both are edge
			// neighbours of the top-right corner.
			var squareA = pointOfInterest + (Vector2) box.transform.right * -2 * halfSize.x;
			var squareC = pointOfInterest + (Vector2) box.transform.up * -2 * halfSize.y;
			
			return isInsideSquareV2(pointOfInterest, squareA, squareC, toTest);
		}
		
		//https://math.stackexchange.com/questions/190111/how-to-check-if-a-point-is-inside-a-rectangle
		//0 <= AM ​* AB ​<= AB ​* AB ​and 0 <= AM ​* AD ​<= AD ​* AD
		[Obsolete]
		public static bool isInsideSquare(Vector2 A, Vector2 B, Vector2 C, Vector2 M) {

			var AB = B - A;
			var AM = M - A;
			var BC = C - B;
			var BM = M - B;

			var dotABAM = Vector2.Dot (AB, AM);
			var dotABAB = Vector2.Dot (AB, AB);
			var dotBCBM = Vector2.Dot (BC, BM);
			var dotBCBC = Vector2.Dot (BC, BC);

			return 0 <= dotABAM && dotABAM <= dotABAB && 0 <= dotBCBM && dotBCBM <= dotBCBC;
		}
		
		/// <summary>
		/// A is a corner and B and C are its two neighbouring corners. M is inside when its
		/// projection on AB lies between A and B and its projection on AC lies between A and C;
		/// points on edges count as inside. Example A(0,0), B(2,0), C(0,1), M(1,0.5) passes all
		/// four tests.
		/// </summary>
		public static bool isInsideSquareV2(Vector2 A, Vector2 B, Vector2 C, Vector2 M) {
			float ax = B.x - A.x;
			float ay = B.y - A.y;
			float cx = C.x - A.x;
			float cy = C.y - A.y;
			
			if ((M.x - A.x) * ax + (M.y - A.y) * ay < 0d)
				return false;

			if ((M.x - B.x) * ax + (M.y - B.y) * ay > 0d)
				return false;

			if ((M.x - A.x) * cx + (M.y - A.y) * cy < 0d)
				return false;

			if ((M.x - C.x) * cx + (M.y - C.y) * cy > 0d)
				return false;

			return true;
		}
		
		 /// <summary>
		 /// The two corners may be any opposite pair in any order; min and max are taken per axis,
		 /// and points on the edges count as inside.
		 /// </summary>
		 public static bool isInsideBoundingSquare(Vector2 cornerA, Vector2 cornerB, Vector2 point) {
			float minX = (cornerA.x < cornerB.x) ? cornerA.x : cornerB.x;
			float maxX = (cornerA.x > cornerB.x) ? cornerA.x : cornerB.x;
			float maxY = (cornerA.y > cornerB.y) ? cornerA.y : cornerB.y;
			float minY = (cornerA.y < cornerB.y) ? cornerA.y : cornerB.y;
			
			if (point.x < minX) {
				return false;
			}
			if (point.x > maxX) {
				return false;
			}
			if (point.y > maxY) {
				return false;
			}
			if (point.y < minY) {
				return false;
			}

			return true;
		 }
		
		/// <summary>
		/// Axis-aligned rectangle from its bottom-left corner and size. Outside a corner region the
		/// distance is to that corner; beside an edge it is the axis gap; inside it is 0. E.g. rect
		/// (0,0) size (2,1), point (5,5) gives the distance to (2,1), which is 5.
		/// </summary>
		public static float DistancePointToRectangle(Vector2 point, Vector2 bottomLeftRect, Vector2 size) {
			if (point.x < bottomLeftRect.x) {
				if (point.y < bottomLeftRect.y) {
					return (point - new Vector2(bottomLeftRect.x, bottomLeftRect.y)).magnitude;
				}
				else if (point.y > bottomLeftRect.y + size.y) {
					return (point - new Vector2(bottomLeftRect.x, bottomLeftRect.y + size.y)).magnitude;
				}
				else {
					return bottomLeftRect.x - point.x;
				}
			}
			else if (point.x > bottomLeftRect.x + size.x) {
				if (point.y < bottomLeftRect.y) {
					return (point - new Vector2(bottomLeftRect.x + size.x, bottomLeftRect.y)).magnitude;
				}
				else if (point.y > bottomLeftRect.y + size.y) {
					return (point - new Vector2(bottomLeftRect.x + size.x, bottomLeftRect.y + size.y)).magnitude;
				}
				else {
					return point.x - (bottomLeftRect.x + size.x);
				}
			}
			else {
				if (point.y < bottomLeftRect.y) {
					return bottomLeftRect.y - point.y;
				}
				else if (point.y > bottomLeftRect.y + size.y) {
					return point.y - (bottomLeftRect.y + size.y);
				}
			}
			return 0.0f;
		}

		/// <summary>
		/// Returns true as soon as any collider in the array collides; an empty array gives false.
		/// </summary>
		public static bool CollideWith(this Collider2D me, Collider2D[] otherCol)
		{
			var collideAnyToAny = true;
			for (var i = 0; i < otherCol.Length; ++i)
			{
				if (me.CollideWith(otherCol[i]))
				{
					collideAnyToAny = false;
					break;
				}
			}

			return !collideAnyToAny;
		}

		public static bool IsInsideOf(Collider2D col, Vector2 position)
		{
			return col.OverlapPoint(position);
		}
		
		/// <summary>
		/// Sorts in place by squared xy distance to position; List.Sort is unstable, so equally
		/// distant objects may end up in any order.
		/// </summary>
		public static void SortGameObjectsClosest(ref List<GameObject> arrayToSort, Vector2 position)
		{
			if (arrayToSort.Count > 0)
			{
				arrayToSort.Sort(delegate(GameObject a, GameObject b)
				{
					return Vector2.SqrMagnitude((Vector2)a.transform.position - position)
						.CompareTo(Vector2.SqrMagnitude((Vector2)b.transform.position - position));
				});
			}
		}
		
		/// <summary>
		/// Entries exactly equal to pos (distance 0) are skipped. For [3,5,9] and pos 5 the
		/// distances are 2,0,4, so index 2 is returned; -1 means empty or all equal.
		/// </summary>
		public static int GetMaxIndexDistanceFrom(List<float> possibleTarget, float pos)
		{
			if (possibleTarget == null || possibleTarget.Count < 1)
			{
				return -1;
			}

			int maxIndex = -1;
			float maxDistance = float.MinValue;
			for (int i = 0; i < possibleTarget.Count; ++i)
			{
				var dist = Mathf.Abs(possibleTarget[i] - pos);
				if (dist > maxDistance && dist != 0)
				{
					maxIndex = i;
					maxDistance = dist;
				}
			}

			return maxIndex;
		}
		
		/// <summary>
		/// Same skipping of zero distances as the max search; for [3,5,9] and pos 5 it returns
		/// index 0. Ties keep the earliest index.
		/// </summary>
		public static int GetMinIndexDistanceFrom(List<float> possibleTarget, float pos)
		{
			if (possibleTarget == null || possibleTarget.Count < 1)
			{
				return -1;
			}

			int minIndex = -1;
			float minTarget = float.MaxValue;
			for (int i = 0; i < possibleTarget.Count; ++i)
			{
				var dist = Mathf.Abs(possibleTarget[i] - pos);
				if (dist < minTarget && dist != 0)
				{
					minIndex = i;
					minTarget = dist;
				}
			}

			return minIndex;
		}
        
        /// <summary>
        /// Corners are in the collider's local space (size and offset only, no transform), ordered
        /// bottom-left, top-left, top-right, bottom-right, with z = 0.
        /// </summary>
        public static Vector3[] GetBoxCollider2DCorners(BoxCollider2D collider)
        {
            Vector3[] corners = new Vector3[4];

            Vector2 size = collider.size;
            Vector2 offset = collider.offset;

            float top = size.y * 0.5f + offset.y;
            float bottom = size.y * -0.5f + offset.y;
            float left = size.x * -0.5f + offset.x;
            float right = size.x * 0.5f + offset.x;

            corners[0] = new Vector3(left, bottom);
            corners[1] = new Vector2(left, top);
            corners[2] = new Vector2(right, top);
            corners[3] = new Vector3(right, bottom);

            return corners;
        }
		
		/// <summary>
		/// Compares squared distances; the strict less-than keeps the earliest of equally close
		/// points, and an empty sequence returns -1.
		/// </summary>
		public static int GetIndexOfClosestPoint(Vector3 target, IEnumerable<Vector3> points)
		{
			int closestIndex = -1;
			float closestPoint = float.MaxValue;
			int index = 0;

			foreach (var point in points)
			{
				var distSquared = (point - target).sqrMagnitude;
				if (distSquared < closestPoint)
				{
					closestPoint = distSquared;
					closestIndex = index;
				}
				++index;
			}
			
			return closestIndex;
		}
		
		/// <summary>
		/// Distances are measured in 3D, so z differences between objects count.
		/// </summary>
		public static int GetIndexOfClosestPoint(Vector3 target, List<GameObject> points, string tagException = "")
		{
			int closestIndex = -1;
			float closestPoint = float.MaxValue;
			int index = 0;

			foreach (var point in points)
			{
				// A skipped object still advances index, so the returned index is a position in
				// the list.
				if (tagException != string.Empty && point.CompareTag(tagException))
				{
					++index;
					continue;
				}
				
				var distSquared = (point.transform.position - target).sqrMagnitude;
				if (distSquared < closestPoint)
				{
					closestPoint = distSquared;
					closestIndex = index;
				}
				++index;
			}
			
			return closestIndex;
		}

		/// <summary>
		/// Each ratio is added to the squared distance, so it biases the choice. Missing ratios
		/// default to 1, which leaves the order unchanged. Target (0,0), points (0,0),(1,0), ratios
		/// [5,1]: scores 5 and 2, so index 1 wins.
		/// </summary>
		public static int GetIndexOfClosestPoint2D(Vector2 target, List<Vector2> points, float[] allRatio = null)
		{
			int closestIndex = -1;
			float closestPoint = float.MaxValue;
			int index = 0;

			foreach (var point in points)
			{
				var ratio = allRatio != null && allRatio.Length > index ? allRatio[index] : 1f;
				var distSquared = (point - target).sqrMagnitude + ratio;
				if (distSquared < closestPoint)
				{
					closestPoint = distSquared;
					closestIndex = index;
				}
				++index;
			}
			
			return closestIndex;
		}

		/// <summary>
		/// Mirror of the closest search with the same additive ratio; ties keep the earliest index
		/// and an empty list returns -1.
		/// </summary>
		public static int GetIndexOfFarthestPoint2D(Vector2 target, List<Vector2> points, float[] allRatio = null)
		{
			int farthestIndex = -1;
			float farthestPoint = float.MinValue;
			int index = 0;

			foreach (var point in points)
			{
				var ratio = allRatio != null && allRatio.Length > index ? allRatio[index] : 1f;
				var distSquared = (point - target).sqrMagnitude + ratio;
				if (distSquared > farthestPoint)
				{
					farthestPoint = distSquared;
					farthestIndex = index;
				}
				++index;
			}
			
			return farthestIndex;
		}
		
		/// <summary>
		/// Converts degrees to a unit vector measured counterclockwise from +x, e.g. 90 gives about
		/// (0,1).
		/// </summary>
		public static Vector2 Vector2FromAngle(float a)
		{
			a *= Mathf.Deg2Rad;
			return new Vector2(Mathf.Cos(a), Mathf.Sin(a));
		}
		
		//https://docs.unity3d.com/ScriptReference/Vector2.Angle.html
		public static float AngleFromVector2(this Vector2 v, bool normalize360 = true)
		{
			// Atan2 yields (-180,180]; with normalize360 negatives are wrapped, so (0,-1) gives
			// -90 and then 270.
			float angle = Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
			if (normalize360 && angle < 0f)
			{
				angle += 360f;
			}
			
			return angle;
		}
		
		/// <summary>
		/// The 2D cross product and dot product act as sine and cosine, so the result is signed and
		/// positive counterclockwise. (1,0) to (0,1) gives 90.
		/// </summary>
		public static float AngleBetweenVector2(Vector2 vector1, Vector2 vector2)
		{
			float sin = vector1.x * vector2.y - vector2.x * vector1.y;
			float cos = vector1.x * vector2.x + vector1.y * vector2.y;
 
			return Mathf.Atan2(sin, cos) * Mathf.Rad2Deg;
		}
		
		/// <summary>
		/// Only the sign of direction is used, and Mathf.Sign(0) is 1, so 0 rotates like a positive
		/// direction. The result is always unit length, whatever the length of v.
		/// </summary>
		public static Vector2 RotateInDirection(Vector2 v, float degree, int direction)
		{
			float angle = Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg;
			angle += Mathf.Sign(direction) * degree;
			return Vector2FromAngle(angle);
		}
		
		public static Vector2 RotateWithQuat(Vector2 v, float degrees) {
			return Quaternion.Euler(0, 0, degrees) * v;
		}
		
		/// <summary>
		/// Rotates about the z axis by angle scaled by blend, applied in the local frame of from;
		/// angle 90 with blend 0.5 adds 45 degrees.
		/// </summary>
		public static Quaternion LerpRotation(Quaternion from, float angle, float blend)
		{
			float angleRotation = angle * blend;
			Quaternion newRotation = Quaternion.AngleAxis(angleRotation, Vector3.forward);
			return from * newRotation;
		}
		
		public static float SignedAngleBetween(Vector3 a, Vector3 b, Vector3 n)
		{
			// angle in [0,180]
			var angle = Vector3.Angle(a, b);
			// The normal n picks which side is positive; Mathf.Sign returns 1 for 0, so parallel
			// vectors get a positive sign.
			var sign = Mathf.Sign(Vector3.Dot(n, Vector3.Cross(a, b)));
			// angle in [-179,180]
			var signed_angle = angle * sign;
			
			return signed_angle;
		}

		/// <summary>
		/// Uses +z as the normal: (1,0,0) to (0,1,0) gives 90 and (1,0,0) to (0,-1,0) gives 270.
		/// Parallel vectors give their unsigned angle.
		/// </summary>
		public static float GetClockWiseAngleBetween(Vector3 a, Vector3 b)
		{
			// angle in [0,180]
			var angle = Vector3.Angle(a, b);
			var sign = Mathf.Sign(Vector3.Dot(Vector3.forward, Vector3.Cross(a, b)));
			if (sign > 0)
			{
				return angle;
			}
			return 360f - angle;
		}

		/// <summary>
		/// Complement of the clockwise version over 360 degrees; because Mathf.Sign(0) is 1, two
		/// identical directions give 360 rather than 0.
		/// </summary>
		public static float GetCounterClockWiseAngleBetween(Vector3 a, Vector3 b)
		{
			// angle in [0,180]
			var angle = Vector3.Angle(a, b);
			var sign = Mathf.Sign(Vector3.Dot(Vector3.forward, Vector3.Cross(a, b)));
			if (sign < 0)
			{
				return angle;
			}
			return 360f - angle;
		}
		
		// Line is actually a segment because of startOfSegment and endOfSegment
		// It calculates the closest point to this segment without caring if the target is after the end or before the start of this segment
		public static Vector3 ClosestPointOnSegment(Vector2 startOfSegment, Vector2 endOfSegment, Vector2 target)
		{
			var startEndMagSqr = (startOfSegment - endOfSegment).sqrMagnitude;
			if (startEndMagSqr == 0.0)
			{
				return startOfSegment;
			}

			// The projection parameter is clamped to [0,1], so a target beyond either end maps to
			// that end; the return converts to a Vector3 with z = 0.
			var startEndSqrMag = Mathf.Max(0, Mathf.Min(1, Vector3.Dot(target - startOfSegment, endOfSegment - startOfSegment) / startEndMagSqr));
			var pos = startOfSegment + startEndSqrMag * (endOfSegment - startOfSegment);
			
			return pos;
		}
		
		public static Vector2 GetClosestPointOnLineSegment(Vector2 A, Vector2 B, Vector2 P)
		{
			Vector2 AP = P - A; //Vector from A to P   
			Vector2 AB = B - A; //Vector from A to B  

			float magnitudeAB = AB.SqrMagnitude(); //Magnitude of AB vector (it's length squared)     
			float AP_dot_AB = Vector2.Dot(AP, AB); //The DOT product of a_to_p and a_to_b     
			// A ratio below 0 or above 1 means the projection falls before A or after B, so the
			// nearer endpoint is returned instead.
			float ab_ratio = AP_dot_AB / magnitudeAB; //The normalized "distance" from a to your closest point  
 
			if (ab_ratio < 0)
				return A;
			else if (ab_ratio > 1)
				return B;
			else
				return A + AB * ab_ratio;
		}
		
		/// <summary>
		/// Targets outside the segment's x span snap to the endpoint on that side. Inside, y rises
		/// from the lower endpoint by |tan(slope)| times the x distance. For (0,0)-(2,2) and target
		/// x 1 this gives (1,1).
		/// </summary>
		public static Vector2 GetXProjectedOnSegment(Vector2 startOfSegment, Vector2 endOfSegment, Vector2 target)
		{
			Vector2 ClosestPointOnSegment = Vector2.zero;
			
			Vector2 maxOfSegment = startOfSegment.x > endOfSegment.x ? startOfSegment : endOfSegment;
			Vector2 minOfSegment = startOfSegment.x < endOfSegment.x ? startOfSegment : endOfSegment;
			Vector2 lowOfSegment = startOfSegment.y < endOfSegment.y ? startOfSegment : endOfSegment;
			
			if (target.x <= minOfSegment.x)
			{
				ClosestPointOnSegment = minOfSegment;
			}
			else if (target.x >= maxOfSegment.x)
			{
				ClosestPointOnSegment = maxOfSegment;
			}
			else
			{
				target.y = lowOfSegment.y;
				var xFromLowPoint = Mathf.Abs(lowOfSegment.x - target.x);
				var yToAdd = Mathf.Abs(Mathf.Tan(AngleFromVector2(endOfSegment-startOfSegment) * Mathf.Deg2Rad)) * xFromLowPoint;
				ClosestPointOnSegment = new Vector2(target.x, yToAdd + target.y);
			}

			return ClosestPointOnSegment;
		}
		
		/// <summary>
		/// Inclusive test of the target's x against the segment's x span.
		/// </summary>
		public static bool PointXInsideSegment(Vector2 startOfSegment, Vector2 endOfSegment, Vector2 target)
		{
			Vector2 maxOfSegment = startOfSegment.x > endOfSegment.x ? startOfSegment : endOfSegment;
			Vector2 minOfSegment = startOfSegment.x < endOfSegment.x ? startOfSegment : endOfSegment;

			return target.x >= minOfSegment.x && target.x <= maxOfSegment.x;
		}
		
		/// <summary>
		/// Targets outside the y span snap to an endpoint. Inside, x is moved from leftOfSegment
		/// (the endpoint with the larger x) by the y distance over |tan(slope)|. For (0,0)-(2,2)
		/// and target y 1: 2 - 1 = 1, giving (1,1).
		/// </summary>
		public static Vector2 GetYProjectedOnSegment(Vector2 startOfSegment, Vector2 endOfSegment, Vector2 target)
		{
			Vector2 ClosestPointOnSegment = Vector2.zero;
			
			Vector2 maxOfSegment = startOfSegment.y > endOfSegment.y ? startOfSegment : endOfSegment;
			Vector2 minOfSegment = startOfSegment.y < endOfSegment.y ? startOfSegment : endOfSegment;
			Vector2 leftOfSegment = startOfSegment.x > endOfSegment.x ? startOfSegment : endOfSegment;
			
			if (target.y <= minOfSegment.y)
			{
				ClosestPointOnSegment = minOfSegment;
			}
			else if (target.y >= maxOfSegment.y)
			{
				ClosestPointOnSegment = maxOfSegment;
			}
			else
			{
				target.x = leftOfSegment.x;
				var yFromLeftPoint = Mathf.Abs(leftOfSegment.y - target.y);
				var xToSub = yFromLeftPoint / Mathf.Abs(Mathf.Tan(AngleFromVector2(endOfSegment-startOfSegment) * Mathf.Deg2Rad));
				ClosestPointOnSegment = new Vector2(target.x - xToSub, target.y);
			}

			return ClosestPointOnSegment;
		}
		
		/// <summary>
		/// Inclusive test of the target's y against the segment's y span.
		/// </summary>
		public static bool PointYInsideSegment(Vector2 startOfSegment, Vector2 endOfSegment, Vector2 target)
		{
			Vector2 maxOfSegment = startOfSegment.y > endOfSegment.y ? startOfSegment : endOfSegment;
			Vector2 minOfSegment = startOfSegment.y < endOfSegment.y ? startOfSegment : endOfSegment;

			return target.y >= minOfSegment.y && target.y <= maxOfSegment.y;
		}

		// Line is actually a segment because of lineA1 and lineA2
		//https://forum.unity.com/threads/how-do-i-find-the-closest-point-on-a-line.340058/
		public static bool IsSegmentIntersect(Vector2 lineA1, Vector2 lineA2, Vector2 lineB3, Vector2 lineB4, ref Vector2 intersectionPoint)
		{
			// d is the determinant of the two direction vectors; zero means parallel or collinear
			// lines, which return false.
			float d = (lineA1.x - lineA2.x) * (lineB3.y - lineB4.y) - (lineA1.y - lineA2.y) * (lineB3.x - lineB4.x);
			if (d == 0) {
				return false;
			}

			Vector2 closestPoint;
			// Standard line-line intersection. For A (0,0)-(2,2) and B (0,2)-(2,0), d is -8 and
			// the point is (1,1).
			closestPoint.x = ((lineB3.x - lineB4.x) * (lineA1.x * lineA2.y - lineA1.y * lineA2.x) - (lineA1.x - lineA2.x) * (lineB3.x * lineB4.y - lineB3.y * lineB4.x)) / d;
			closestPoint.y = ((lineB3.y - lineB4.y) * (lineA1.x * lineA2.y - lineA1.y * lineA2.x) - (lineA1.y - lineA2.y) * (lineB3.x * lineB4.y - lineB3.y * lineB4.x)) / d;
 
			// Check both rays to check if there on segment
			if (closestPoint.x < Mathf.Min(lineA1.x, lineA2.x) || closestPoint.x > Mathf.Max(lineA1.x, lineA2.x))
			{
				return false;
			}
			if (closestPoint.x < Mathf.Min(lineB3.x, lineB4.x) || closestPoint.x > Mathf.Max(lineB3.x, lineB4.x))
			{
				return false;
			}
			if (closestPoint.y < Mathf.Min(lineA1.y, lineA2.y) || closestPoint.y > Mathf.Max(lineA1.y, lineA2.y))
			{
				return false;
			}
			if (closestPoint.y < Mathf.Min(lineB3.y, lineB4.y) || closestPoint.y > Mathf.Max(lineB3.y, lineB4.y))
			{
				return false;
			}
			
			// The point is written before the endpoint check, so intersectionPoint is updated even
			// when the result is false because the point touches lineA1 or lineA2.
			intersectionPoint = closestPoint;
			return closestPoint != lineA1 && closestPoint != lineA2; // Rebouch sur l'extrémité : Je suis dessus, je suis pas encore rentré
		}
		
		#region Life Bar helpers
		//https://forum.unity.com/threads/how-do-i-make-a-ui-element-follow-a-moving-3d-object.276494/
		public static Vector2 WorldToCanvasPosition(RectTransform canvas, Camera camera, Vector3 position)
		{
			//Vector position (percentage from 0 to 1) considering camera size.
			//For example (0,0) is lower left, middle is (0.5,0.5)
			var temp = (Vector2)camera.WorldToViewportPoint((Vector2)position);

			//Calculate position considering the support size.
			temp.x *= canvas.sizeDelta.x;
			temp.y *= canvas.sizeDelta.y;

			//Adjust for the pivot for your "Background" Image.
			temp.x -= canvas.sizeDelta.x * canvas.pivot.x;
			// Canvas 800x600 with pivot (0.5,0.5): viewport (0.5,0.5) maps to (400,300), then
			// (0,0) relative to the pivot.
			temp.y -= canvas.sizeDelta.y * canvas.pivot.y;

			return temp;
		}

		#endregion
	}
}
