/*
 * Supplies fixed values for the parameter names WINNER and NUM PLAYERS, matched exactly, and
 * returns null for any other name.
 */
using I2.Loc;
using UnityEngine;


namespace I2.Loc
{
	public class GlobalParametersExample : RegisterGlobalParameters
	{
		public override string GetParameterValue( string ParamName )
		{
			if (ParamName=="WINNER")
				return "Robin";
			if (ParamName=="NUM PLAYERS")
				return 5.ToString();

			return null;
		}
	}
}
