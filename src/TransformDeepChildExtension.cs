/*
 * Searches descendants depth-first, checking each child's name before descending into it, and
 * returns the first match or null.
 */
using UnityEngine;

public static class TransformDeepChildExtension
{
    public static Transform FindDeepChild(this Transform aParent, string aName)
    {
        foreach (Transform child in aParent)
        {
            if (child.name == aName)
            {
                return child;
            }
            Transform result = child.FindDeepChild(aName);
            if (result != null)
            {
                return result;
            }
        }
        return null;
    }
}
