/*
 * Empty component whose only effect is requiring an Animator.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class MapPaginator : MonoBehaviour
{
}
