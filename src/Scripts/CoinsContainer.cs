/*
 * Holds the digit images of a coin display; Scenes.BuildStart fills five.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinsContainer : MonoBehaviour
{
    public Image[] golds;
    public int coinLength = 5;
}
