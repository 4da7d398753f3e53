/*
 * Point-and-stick pieces for a 2D cloth: each Point advances itself from its current and previous
 * positions using weights held by its owning cloth, and each Constraint pulls its two points back
 * toward the distance they had when it was built.
 */
using UnityEngine;

namespace Cloth2D {
	public class Constraint
	{

		Point p1;
		Point p2;

		readonly float restLength;
		readonly float squaredRestLength;

		public Constraint( Point p1, Point p2 )
		{
			this.p1 = p1;
			this.p2 = p2;
			restLength = Length( p1.current - p2.current );
			squaredRestLength = restLength * restLength;
		}

		public void Satisfy()
		{
			Vector2 diff = p2.current - p1.current;
			float squareLength = SquaredLength( diff );

			// Approximates half the relative stretch without a square root; e.g. rest 1 and length
			// 2 give (4-1)/(2*5) = 0.3, so each end moves 0.3 of diff toward the other and the gap
			// shrinks to 0.8.
			float scalar = ( squareLength - squaredRestLength ) / ( ( squaredRestLength + squareLength ) * 2 );

			p1.current = p1.current + diff * scalar;
			p2.current = p2.current - diff * scalar;
		}

		public static float SquaredLength( Vector2 v2 ) {
			return v2.x * v2.x + v2.y * v2.y;
		}

		public static float Length( Vector2 v2 ) {
			return Mathf.Sqrt( v2.x * v2.x + v2.y * v2.y );
		}
	}

	public class Point
	{

		public Vector2 current;
		public Vector2 previous;
		public Cloth2D cloth;

		public Point( Vector2 position, Cloth2D cloth )
		{
			this.cloth = cloth;
			current = previous = position;
		}

		public void Move() {
			Vector2 temp = current * cloth.speedSpacingCurrent - previous * cloth.speedSpacingPrevious + cloth.globalForce;
			previous = current;
			current = temp;
		}
	}
}
