using UnityEngine;

/// <summary>
/// The invisible box the ball has to hit in, simple enough
/// </summary>
public class Hole : MonoBehaviour
{
    void OnTriggerEnter(Collider c)
    {
        // Any collider entering scores, so only the ball should be able to reach this trigger.
        Game.game.ScoreHole();
    }
}
