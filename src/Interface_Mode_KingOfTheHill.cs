/*
 * Indicator for the HoldThePoint mode, which has a single capture point. Awake creates that one
 * indicator and OnPointCreated stores it. UpdateInterface pushes each CaptureData snapshot to it
 * and plays the capture animation when control passes to a team. A reset keeps the object and
 * restores its defaults instead of destroying it.
 */
using Game.Loop;
using General;
using UnityEngine;

public class Interface_Mode_KingOfTheHill : Interface_Mode_PointsBase
{
    public static Interface_Mode_KingOfTheHill Instance;
    
    public override void Awake()
    {
        base.Awake();
        Instance = this;
        CreateCapturePointUI();
    }

    public override void OnStartClient()
    {
        // The canvas starts enabled only when the current map's match type is HoldThePoint.
        bool state = GameLoopManager.Instance.GetCurrentMapInfo().MatchTypeInfo == MatchType.HoldThePoint;
        _canvas.enabled = state;
    }

    public void UpdateInterface(CaptureData data)
    {
        UpdateCapturePointUI(data);
    }

    private void UpdateCapturePointUI(CaptureData data)
    {
        
        // Skips updates if the prefab was never instantiated or lacks the element component.
        if (_capturePointUI?.GameObject == null||_capturePointUI?.uiElement == null) return;

        bool stateChanged = false;

        // Если точку захватили (контроллируемая команда отличается, не None)
        if (_capturePointUI.currentTeam != data.ControllingTeam && data.ControllingTeam != TeamType.None)
        {
            stateChanged = true;
            Debug.Log($"Точка King of the Hill была захвачена командой {data.ControllingTeam}!");
        }

        _capturePointUI.currentTeam = data.ControllingTeam;

        _capturePointUI.uiElement.UpdateStatusText(data);
        _capturePointUI.uiElement.UpdatePeopleVisibility(data);
        _capturePointUI.uiElement.UpdateBlockedVisibility(data);
        _capturePointUI.uiElement.UpdateFillImage(data);

        if (stateChanged)
        {
            _capturePointUI.uiElement.PlayCaptureAnimation(data.ControllingTeam);
        }
    }


    protected override void ResetCapturePoint()
    {
        // Resetting the team to None means the next capture by either team replays the animation.
        _capturePointUI.currentTeam = TeamType.None;
        _capturePointUI.uiElement.ResetUI();
    }

    protected override void OnPointCreated(CapturePointUI capturePointUI)
    {
        _capturePointUI = capturePointUI;
    }

    /// <summary>
    /// Assumes Awake already created the indicator; NeedShow chooses between showing and hiding the
    /// banner.
    /// </summary>
    public override void UpdatePointNotification(CaptureViewClientData captureViewClientData)
    {
        if (captureViewClientData.NeedShow) _capturePointUI.uiElement.Warnings.Show(captureViewClientData);
        else
        {
            _capturePointUI.uiElement.Warnings.Hide();
        }
    }

    #region [ARGUMENTS]

    private CapturePointUI _capturePointUI;

    //------------------------------

    #endregion
}
