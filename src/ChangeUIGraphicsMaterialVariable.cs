/*
 * Every frame, pushes one inspector-set value onto a named property of a UI Graphic's material,
 * choosing float, int or colour by propertyType.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeUIGraphicsMaterialVariable : MonoBehaviour
{
    public Graphic graphicsTarget;
    public string shaderPropertyName;

    public enum PropertyType { Float, Int, Color };
    public PropertyType propertyType;
    [Header("Value")]
    public float floatValue;
    public int intValue;
    public Color colorValue;

    int shaderPropertyID;
    
	// Use this for initialization
	void Awake ()
    {
        // The name is hashed once here, so changing shaderPropertyName after Awake does not change
        // which property is set.
        shaderPropertyID = Shader.PropertyToID(shaderPropertyName);
	}
	
	// Update is called once per frame
	void Update ()
    {
        // The value fields that don't match propertyType are ignored.
        switch (propertyType)
        {
            case PropertyType.Float:
                graphicsTarget.material.SetFloat(shaderPropertyID, floatValue);
                break;
            case PropertyType.Int:
                graphicsTarget.material.SetInt(shaderPropertyID, intValue);
                break;
            case PropertyType.Color:
                graphicsTarget.material.SetColor(shaderPropertyID, colorValue);
                break;
        }
    }
}
