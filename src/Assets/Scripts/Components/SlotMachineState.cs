/*
 * Bit flags for the slot machine's combined state. Each member is a distinct power of two, so
 * values such as FreeSpins and WaitServerData can be held together.
 */
using System;
using System.Diagnostics;
using Assets.Scripts.Components.MiniGames;
using Assets.Scripts.Network.Protocol;
using Assets.Scripts.Network;
using Assets.Scripts.Utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Components
{
	[Flags]
	public enum SlotMachineState
	{
		/// <summary>
		/// None is zero, so testing for it with a bitwise AND is always false.
		/// </summary>
		None = 0x0,
		Ready = 0x1,
		WillRunFreeSpins = 0x2,
		WillRunBonusGame = 0x4,
		WillRunCollectBonusGame = 0x8,
		FreeSpins = 0x10,
		AutoSpins = 0x20,
		Spins = 0x40,
		WaitLevelUp = 0x80,
		WaitServerData = 0x100,
		SpinIsRun = 0x200,
		SpinIsEnd = 0x400
	}
}
