/*
 * Holds progress and done images; Start and Update do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Match3Boost : MonoBehaviour {
    public Image Progress;
    public Image Done;

	void Start () {
		
	}
	
	void Update () {
		
	}
}
