/*
 * Holds references to the human model object and an Animator.
 */
using UnityEngine;

public class HumanBodyView : MonoBehaviour
{
    public Animator animator;
    public GameObject HumanModel;
}
