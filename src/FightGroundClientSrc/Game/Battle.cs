/*
 * Names the two battle modes, level-based and endless play.
 */
using UnityEngine;
using DG.Tweening;

public enum BattleMode
{
    LEVEL,
    ENDLESS
};
