/*
 * Reads and writes a room's custom options through the master server toolkit. The constructor
 * subscribes to the room-registered event and takes any RoomController that already exists. Until
 * a controller is known, updates log a warning and do nothing, and enum reads return the given
 * default.
 */
using MasterServerToolkit.MasterServer;
using UnityEngine;

namespace Game.Loop
{
    public class CustomPropertyReader
    {
        private RoomController _roomController;
        private RoomServerManager _roomServerManager;

        public CustomPropertyReader(RoomServerManager roomServerManager)
        {
            _roomServerManager = roomServerManager;
            Init();
        }

        public void Init()
        {
            if (_roomServerManager != null)
            {
                // The listener covers a room that registers later, and the check below covers one
                // registered before this reader was built.
                _roomServerManager.OnRoomRegisteredEvent.AddListener(OnRoomRegistered);
                if (_roomServerManager.RoomController != null)
                {
                    _roomController = _roomServerManager.RoomController;
                }
            }
            else
            {
                Debug.LogWarning("ROOM SERVER MANAGER NOT FOUND");
            }
        }

        /// <summary>
        /// Вызывается, когда комната регистрируется на сервере.
        /// Получает RoomController.
        /// </summary>
        private void OnRoomRegistered(RoomController roomController)
        {
            _roomController = roomController;
        }

        /// <summary>
        /// Обновляет кастомное свойство комнаты в структуре RoomOptions и сохраняет изменения.
        /// </summary>
        /// <param name="key">Ключ свойства</param>
        /// <param name="value">Значение свойства</param>
        public void UpdateRoomProperty(string key, string value)
        {
            if (_roomController == null)
            {
                Debug.LogWarning($"RoomController не установлен. Невозможно обновить свойства комнаты.");
                return;
            }

            // Обновляем кастомное свойство комнаты в структуре RoomOptions
            _roomController.Options.CustomOptions.Set(key, value);

            // Сохраняем изменения на MasterServer
            _roomController.SaveOptions(_roomController.Options, (success, error) =>
            {
                // A failed save only logs the error; the new value stays in the local options.
                if (!success)
                {
                    Debug.LogError($"Ошибка при обновлении кастомного свойства комнаты '{key}': " + error);
                }
            });
        }
        /// <summary>
        /// From Options extract the preferred mode
        /// </summary>
        public string GetEnum<T>(string key, string defaultValue = "None") where T : struct, System.Enum
        {
            if (_roomController != null)
            {
                // defaultValue is parsed as T even when the key is stored, so it must name a
                // member of T or Enum.Parse throws. The stored or default enum value is returned
                // as its name string.
                return _roomController.Options.CustomOptions.AsEnum(key, (T)System.Enum.Parse(typeof(T), defaultValue)).ToString();
            }
            // Without a controller the default string comes back as given, without being parsed.
            return defaultValue;
        }
    }
}
