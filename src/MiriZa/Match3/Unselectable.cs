/*
 * Empty component with no members, usable only as a marker on GameObjects.
 */
using UnityEngine;

namespace MiriZa.Match3
{
    public class Unselectable : MonoBehaviour
    {
    }
}
