/*
 * Empty MonoBehaviour component; it adds no fields or behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class SLHelpWindow : MonoBehaviour {
}
