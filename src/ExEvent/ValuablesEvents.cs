/*
 * Events carrying gains: a CurrencyGained, an ExpGained, or a resource list with its world point
 * and source camera type. Each is raised through InternalCall.
 */
using System.Collections.Generic;
using UI.Valuables;
using UnityEngine;

namespace ExEvent
{
    public class ValuablesEvents
    {
        public sealed class VisCurrency : BaseEvent
        {
            public CurrencyGained Gained { get; private set; }

            public static void Call(CurrencyGained gained)
            {
                InternalCall(new VisCurrency { Gained = gained });
            }
        }

        public sealed class VisExp : BaseEvent
        {
            public ExpGained Gained { get; private set; }

            public static void Call(ExpGained gained)
            {
                InternalCall(new VisExp { Gained = gained });
            }
        }

        public sealed class VisRes : BaseEvent
        {
            public Vector3 WorldPoint { get; private set; }
            /// <summary>
            /// Stored exactly as given, next to WorldPoint.
            /// </summary>
            public SourceCamtype CameraType { get; private set; }
            /// <summary>
            /// The list reference is stored as is, without copying, so later changes to that list
            /// show through the event.
            /// </summary>
            public List<ResourceItem> Resources { get; private set; }

            public static void Call(Vector3 worldPoint, SourceCamtype cameraType, List<ResourceItem> resources)
            {
                InternalCall(new VisRes { WorldPoint = worldPoint, CameraType = cameraType, Resources = resources });
            }
        }
    }
}
