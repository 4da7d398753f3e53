/*
 * Marker property attribute with no fields; its type alone carries meaning.
 */
using UnityEngine;

namespace VelveTec
{
    public class StateName : PropertyAttribute
    {
        public StateName()
        {

        }
    }
}
