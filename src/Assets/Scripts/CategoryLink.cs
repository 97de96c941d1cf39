/*
 * Holds references to a category title label and a game container transform.
 */
using UnityEngine;
using TMPro;

public class CategoryLink : MonoBehaviour
{
    public TMP_Text categoryTitle;
    public Transform gameContainer;
}
