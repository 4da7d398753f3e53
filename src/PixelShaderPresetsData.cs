using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// List of shader presets for each level
/// </summary>
public class PixelShaderPresetsData : ScriptableObject
{
	/// <summary>
	/// List of shader presets to apply
	/// </summary>
	[HideInInspector]
	public PixelShaderPresetsData.Preset[] presets;

	/// <summary>
	/// A list of params that can be changed by the shader preset
	/// </summary>
	[Serializable]
	public class Preset 
	{
		/// <summary>
		/// The name of the preset
		/// </summary>
		public string Name = "NoName";

		/// <summary>
		/// All shader params changes
		/// </summary>
		public Preset.ParamChanges[] allChanges;

		/// <summary>
		/// The duration if this changes happen in Play mode
		/// </summary>
		public float changeDuration = 1.0f;

        /// <summary>
        /// Constructor of preset - Copy and duplicate reference to the copied preset
        /// </summary>
        /// <param name="toCopy"></param>
        public Preset(Preset toCopy) {
            // Deep copy, so the returned preset can be edited without touching the shared asset; a
            // null allChanges on the source throws here.
            Name = toCopy.Name;
            changeDuration = toCopy.changeDuration;
            ParamChanges[] building = new ParamChanges[toCopy.allChanges.Length];
            for (int i=0; i < toCopy.allChanges.Length; i++) {
                // Each entry is copied field by field; the texture is shared by reference, not
                // duplicated.
                building[i] = new ParamChanges(toCopy.allChanges[i]);
            }
            allChanges = building;
        }

        /// <summary>
        /// Param type
        /// </summary>
        [Serializable]
		public class ParamChanges 
		{
			/// <summary>
			/// Type of parameter to write on
			/// </summary>
			public ParamType paramType;

			/// <summary>
			/// Vector4 Param
			/// </summary>
			public Vector4 vector4Param;

			/// <summary>
			/// Color Param
			/// </summary>
			[ColorUsage(true, true, 0f, 1000f, 0f, 1000f)]
			public Color colorParam;

			/// <summary>
			/// Number Param
			/// </summary>
			public float floatParam;

			/// <summary>
			/// Texture Param
			/// </summary>
			public Texture textParam;

			/// <summary>
			/// Name of the shader param
			/// </summary>
			public string Name = "NoName";

            /// <summary>
            /// Constructor of ParamChanges - copier constructor
            /// </summary>
            /// <param name="toCopy"></param>
            public ParamChanges (ParamChanges toCopy) {
                // Copies every typed field, not only the one paramType selects, so a later type
                // switch still finds the old values.
                Name = toCopy.Name;
                paramType = toCopy.paramType;
                vector4Param = toCopy.vector4Param;
                colorParam = toCopy.colorParam;
                floatParam = toCopy.floatParam;
                textParam = toCopy.textParam;
            }

            /// <summary>
            /// Parameter Type
            /// </summary>
            public enum ParamType
			{
				/// <summary>
				/// AffectType, ApplyChange, GetChange and BlendChange switch on these values, so a
				/// new type needs a case in each of them or it is silently skipped.
				/// </summary>
				floatParam,
				ColorParam,
				Texture,
				Vector4Param
			}
		}
		
	}
}
