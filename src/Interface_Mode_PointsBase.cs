using Game.Loop;
using UnityEngine;
using FishNet.Object;

/// <summary>
/// Links one spawned indicator to its team state; currentTeam detects a change of holder.
/// </summary>
[System.Serializable]
public class CapturePointUI
{
    public GameObject GameObject;
    public CapturePointUIElement uiElement;
    public CapturePoint CapturePoint;

    public string pointName;
    public General.TeamType currentTeam = General.TeamType.None;
}

public class Interface_Mode_PointsBase : Interface_Mode_Base
{
    /// <summary>
    /// With a missing prefab or parent nothing is created and OnPointCreated is never called.
    /// </summary>
    protected void CreateCapturePointUI()
    {
        if (_prefab == null || _parent == null)
        {
            Debug.LogWarning($"CreateCapturePointUI: _prefab={_prefab}, _parent={_parent}");
            return;
        }

        GameObject gameObject = Instantiate(_prefab, _parent);
        CapturePointUIElement ui = gameObject.GetComponent<CapturePointUIElement>();
        CapturePointUI capturePointUI = new CapturePointUI()
            { GameObject = gameObject, uiElement = ui, CapturePoint = gameObject.GetComponent<CapturePoint>() };
        OnPointCreated(capturePointUI);
    }

    /// <summary>
    /// Clients only; each mode decides how to reset.
    /// </summary>
    [ObserversRpc(ExcludeServer = true)]
    public void Observer_ResetCapturePoint()
    {
        ResetCapturePoint();
    }

    protected virtual void ResetCapturePoint()
    {
        // Виртуальный метод, без изменений
    }

    protected virtual void OnPointCreated(CapturePointUI capturePointUI)
    {
        // Виртуальный метод, универсальное создание UI должно быть в базовом, 
        // добавление же в список или в какое-то место — уже в наследнике
    }

    [Client]
    public virtual void UpdatePointNotification(CaptureViewClientData captureViewClientData)
    {
        // Виртуальный метод, который в наследниках переопределяется и содержит логику,
        // специфичную для каждого режима.
    }

    [SerializeField] private Transform _parent;
    [SerializeField] private GameObject _prefab;
}
