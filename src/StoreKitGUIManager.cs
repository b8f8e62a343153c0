/*
 * Empty component deriving from Prime31.MonoBehaviourGUI.
 */
using UnityEngine;

public class StoreKitGUIManager : Prime31.MonoBehaviourGUI
{}
