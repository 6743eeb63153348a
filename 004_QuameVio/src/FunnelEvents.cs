/*
 * Names the player funnel steps to report, from game launch through placing an unlocked character.
 */
using UnityEngine;

public enum FunnelEvents
{
    GAME_LAUNCHED,
    TITLE_PLAY_CLICKED,
    COLLECTION_SCREEN_LOADED,
    GAMEPLAY_SCREEN_LOADED,
    PRELEVELPOPUP_LOADED,
    PRELEVELPOPUP_PLAYCLICKED,
    WIN_FIRST_LEVEL,
    SMURF_UNLOCK_OPEN,
    UNLOCKEDSMURF_PLACED,
}
