using System;
using System.Collections.Generic;
using System.IO.Pipes;
using AmongUs.GameOptions;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Hazel;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Attributes;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Concurrent;
using Random = System.Random;


namespace SyndicateMod
{
    public partial class SyndicateGUI : MonoBehaviour
    {
        private enum AntiVoteKickStage
        {
            Idle = 0,
            Disconnect,
            WaitDisconnected,
            Rejoin,
            WaitJoined
        }
        private enum AutoKickStage
        {
            Idle = 0,
            SendVote,   // 먼저 한번 보팅
            Disconnect, // 보팅 다음 연결 해제
            WaitDisconnected,
            Rejoin,
            WaitJoined
        }

        public enum ColorPickerTarget
        {
            GuiAccent  = 0,
            ChatAccent = 1,
            WorldColor = 2,
        }

        // 변신 해제 후 저장해둔 역할 복원
        private IEnumerator RevertAllMorphsCoroutine(List<PlayerControl> list)
        {
            _isMorphingInProgress = true;
            try
            {
                if (ShipStatus.Instance == null) yield break;

                RoleEffectAnimation shapeshiftAnim = DestroyableSingleton<RoleManager>.Instance?.shapeshiftAnim;

                for (int i = 0; i < list.Count; i++)
                {
                    PlayerControl pc = list[i];
                    if (pc == null || pc.Data == null || pc.Data.Disconnected) continue;

                    try { pc.RpcRejectShapeshift(); } catch { }
                    try { pc.RejectShapeshift(); } catch { }
                    try
                    {
                        var shapeshifter = pc.Data.Role as ShapeshifterRole;
                        if (shapeshifter != null)
                        {
                            shapeshifter.RevertPlayerToNormal(true, false);
                        }
                    }
                    catch { }

                    if (shapeshiftAnim != null)
                    {
                        PlayRoleEffect(shapeshiftAnim, pc);
                    }

                    float wait = 0.1f;
                    while (wait > 0f)
                    {
                        wait -= Time.deltaTime;
                        yield return null;
                    }
                }

                float settle = 0.35f;
                while (settle > 0f)
                {
                    settle -= Time.deltaTime;
                    yield return null;
                }

                foreach (KeyValuePair<byte, RoleTypes> saved in _morphSavedRoles)
                {
                    PlayerControl target = FindPlayerControlById(saved.Key);
                    if (target == null || target.Data == null || target.Data.Disconnected || saved.Value == RoleTypes.Shapeshifter) continue;

                    try { DestroyableSingleton<RoleManager>.Instance?.SetRole(target, saved.Value); } catch { }
                    try { target.RpcSetRole(saved.Value, false); } catch { }

                    yield return null;
                }

                _morphSavedRoles.Clear();
                _morphSavedAppearances.Clear();
            }
            finally
            {
                _isMorphingInProgress = false;
                UpdateWinCriteriaLock();
            }
        }
	}
}
