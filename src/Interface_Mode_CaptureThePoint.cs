/*
 * Indicators for the PointCapture mode, one per capture point, are kept in a list whose index
 * matches both the info list and CaptureViewClientData.Index. Awake sets the singleton and creates
 * a first indicator through the base factory, which hands it back via OnPointCreated. Info updates
 * grow the list as needed and refresh each indicator. A reset destroys all of them, so the next
 * info update rebuilds from an empty list.
 */
using System.Collections.Generic;
using UnityEngine;
using Game.Loop;
using General;
using FishNet.Object;

public class Interface_Mode_CaptureThePoint : Interface_Mode_PointsBase
{
    public static Interface_Mode_CaptureThePoint Instance;

    public override void Awake()
    {
        base.Awake();
        Instance = this;

        CreateCapturePointUI(); // Создаём один объект точки
    }

    public override void OnStartClient()
    {
        // A null map info yields false, leaving the canvas off.
        bool state = GameLoopManager.Instance.GetCurrentMapInfo()?.MatchTypeInfo == MatchType.PointCapture;
        _canvas.enabled = state;
    }

    protected override void ResetCapturePoint()
    {
        for (int i = 0; i < _capturePointUIs.Count; ++i)
        {
            if (_capturePointUIs[i] != null)
                Destroy(_capturePointUIs[i].GameObject);
        }
        _capturePointUIs.Clear();
    }

    /// <summary>
    /// Indicators are added until there are as many as infos but never removed; only those with an
    /// info are updated.
    /// </summary>
    public void UpdateCapturePointsUIFromInfo(List<CapturePointInfo> capturePointInfos)
    {
        if (capturePointInfos.Count != _capturePointUIs.Count)
        {
            while (_capturePointUIs.Count < capturePointInfos.Count)
                CreateCapturePointUI();
        }

  

        for (int i = 0; i < capturePointInfos.Count; ++i)
        {
            if (_capturePointUIs[i] != null)
                UpdateCapturePointUIFromInfo(_capturePointUIs[i], capturePointInfos[i]);
        }
    }

    private void UpdateCapturePointUIFromInfo(CapturePointUI ui, CapturePointInfo info)
    {
        if (ui.GameObject == null) return;

        ui.GameObject.SetActive(true);


        // The capture animation plays only when control moves to a real team, e.g. None to Blue or
        // Blue to Red; Blue to None or an unchanged team does not animate.
        bool stateChanged = false;

        // Если точку захватили (контроллируемая команда отличается, не None)
        if (ui.currentTeam != info.controllingTeam && info.controllingTeam != TeamType.None)
        {
            stateChanged = true;
        }

        // Stored after the comparison so the next update compares against this value.
        ui.currentTeam = info.controllingTeam;

        // Repacks the network info into the CaptureData shape the element's update methods read.
        CaptureData data = new CaptureData()
        {
            ControllingTeam = info.controllingTeam,
            CapturingTeam = info.capturingTeam,
            CaptureProgress = info.captureProgress,
            MaxTimeToCapture = info.maxTimeToCapture,
            IsCapturing = info.isCapturing,
            PlayersInTriggerBlue = info.bluePlayersInPoint,
            PlayersInTriggerYellow = info.yellowPlayersInPoint,
            IsBlocked = info.isBlocked
        };

        ui.uiElement.UpdateStatusText(data);
        ui.uiElement.UpdatePeopleVisibility(data);
        ui.uiElement.UpdateBlockedVisibility(data);
        ui.uiElement.UpdateFillImage(data);

        // PlayCaptureAnimation also swaps the background sprite, the only place this mode updates
        // it.
        if (stateChanged)
        {
            ui.uiElement.PlayCaptureAnimation(info.controllingTeam);
        }
    }


    [Client]
    public override void UpdatePointNotification(CaptureViewClientData captureViewClientData)
    {
        // Out-of-range indexes, including any arriving after a reset cleared the list, are
        // ignored.
        if (captureViewClientData.Index >= _capturePointUIs.Count || captureViewClientData.Index < 0)
        {
            return;
        }

        CapturePointUI capturePointUI = _capturePointUIs[captureViewClientData.Index];
        if (capturePointUI != null)
        {
            if (captureViewClientData.NeedShow) capturePointUI.uiElement.Warnings.Show(captureViewClientData);
            else
            {
                capturePointUI.uiElement.Warnings.Hide();
            }
        }
    }

    protected override void OnPointCreated(CapturePointUI capturePointUI)
    {
        // Creation order defines the index each indicator answers to.
        _capturePointUIs.Add(capturePointUI);
    }

    #region [ARGUMENTS]

    private List<CapturePointUI> _capturePointUIs = new List<CapturePointUI>();

    //-----------------------------------

    #endregion
}
