/*
 * Holds the three stimulators that CharBot binds and compares by reference.
 */
using UnityEngine;

public class StimulatorHolder : MonoBehaviour {

	public BotStimulator topStimulator;
	public BotStimulator centerStimulator;
	public BotStimulator bottomStimulator;
}
