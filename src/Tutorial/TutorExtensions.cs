/*
 * Finds the first child marker of type T whose Marker string equals the given text, searching
 * inactive children by default. It returns null when root is null or when nothing matches.
 */
using UnityEngine;

namespace Tutorial
{
  public static class TutorExtensions
  {
    public static T Find<T>(this Component root, string marker, bool includeInactive = true) where T : TutorialMarker
    {
      if (root == null)
      {
        Debug.LogWarning("root component is null");
        return null;
      }
      
      var markers = root.GetComponentsInChildren<T>(includeInactive);
      foreach (var m in markers)
      {
        if (m.Marker == marker) return m;
      }
      return null;
    }
  }
}
