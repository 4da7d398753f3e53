/*
 * Inspector range types: each attribute holds slider limits, and each range class holds a chosen
 * start and end and returns a random value between them.
 */
using UnityEngine;

public class MinMaxRangeAttribute : PropertyAttribute
{
    public float minLimit;
    public float maxLimit;
    public MinMaxRangeAttribute(float minLimit, float maxLimit)
    {
        this.minLimit = minLimit;
        this.maxLimit = maxLimit;
    }

}

[System.Serializable]
public class MinMaxRange
{
    public float rangeStart;
    public float rangeEnd;

    public float GetRandomValue()
    {
        return Random.Range(rangeStart, rangeEnd);
    }
}

public class IntMinMaxRangeAttribute : PropertyAttribute
{
    public float minLimit;
    public float maxLimit;
    public IntMinMaxRangeAttribute(int minLimit, int maxLimit)
    {
        this.minLimit = minLimit;
        this.maxLimit = maxLimit;
    }

}

[System.Serializable]
public class IntMinMaxRange
{
    public int rangeStart;
    public int rangeEnd;

    public int GetRandomValue()
    {
        // Unity's int overload excludes rangeEnd, so a range of 1 to 3 returns only 1 or 2.
        return Random.Range(rangeStart, rangeEnd);
    }
}
