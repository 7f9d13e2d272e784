// Stand-in for the third-party particle-effect script SC_Duration, for running the game's scripts off-engine.
// Particles are not simulated here, so restarting the effect's timing shows nothing.
using UnityEngine;

public class SC_Duration : MonoBehaviour
{
    public void Activate()
    {
    }
}
