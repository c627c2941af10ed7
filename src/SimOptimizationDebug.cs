/*
 * Debug component that runs global initialization on Start and shows two buttons. Test2 sets up a
 * GameSimulator with the current player car's cloned parameters over a quarter distance and asks
 * FindBestEngineMult for a multiplier that reaches power 13000.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SimOptimizationDebug : MonoBehaviour
{
    // Use this for initialization
    private IEnumerator Start ()
    {
        // Start waits for Global.InitCoroutine, so CarManager is set up before Test2 is used.
        yield return StartCoroutine(Global.InitCoroutine());
    }

    private void Test ()
    {
    }

    private void Test2 ()
    {
		int targetPower = 13000;

		GameSimulator simulator = new GameSimulator();
		simulator.Setup(CarManager.Instance.CurrentPlayerCar.GetParams(true).Clone(), RaceDistance.Quarter);
		int mult = simulator.FindBestEngineMult(targetPower);
    }

    private void OnGUI ()
    {
        if (GUILayout.Button("Test"))
        {
            Test();
        }
        if (GUILayout.Button("Test2"))
        {
            Test2();
        }
    }
}
