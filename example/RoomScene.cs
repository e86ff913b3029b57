// The "Room" scene, built in code: the network manager, the spawner, the game loop with one map per listed map type (a
// location with spawn points, doors, walls and camera points, and a mode object per match type), the timer, data and vote
// managers, the round and capture-mode screens, chat, pickups, closets, training dummies and the master's room manager.
// Every map has the same blank layout: the blue team's side at -z, the red team's at +z, the capture points between them.
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Object;
using Game.Enemy;
using Game.Items;
using Game.Loop;
using General;
using General.Interface;
using MasterServerToolkit.MasterServer;
using Online.Boot;
using UnityEngine;
using Make = Example.Build;

namespace Example
{
    public static class RoomScene
    {
        /// <summary>Each team with its side of the map (-1 or +1 along z).</summary>
        static readonly (TeamType team, float side)[] Teams = { (TeamType.Blue, -1f), (TeamType.Red, 1f) };
        const float SpawnZ = 24f, WallZ = 14f;
        static GameObject _pointView, _voteCard;

        public static void Build()
        {
            Assets.AddNetworkManager();
            Assets.AddGeneralFunc();
            Make.Add<ObjectPool>("ObjectPool").Set("_poolSizeMax", 200);

            var loop = Networked<GameLoopManager>("GameLoopManager");
            Transform maps = Make.Object("Maps").transform;
            loop.Set("_mapList", Assets.MatchMaps.Types.Select(m => Map(m.Type, maps)).ToArray());
            Networked<GameLoop_Timer>("GameLoop_Timer");
            Networked<GameDataManager>("GameDataManager");

            var vote = Screen<MatchViewVoteManager>("MapVote");
            _voteCard = _voteCard ? _voteCard : Make.Prefab("MapCard", typeof(RectTransform), typeof(MatchViewVoteInfo));
            vote.gameObject.AddComponent<MatchViewVoteCollector>().Set("_prefab", _voteCard);
            Screen<Interface_RoundView>("RoundView");
            _pointView = _pointView ? _pointView : PointView();
            Screen<Interface_Mode_CaptureThePoint>("Mode_CaptureThePoint").Set("_prefab", _pointView);
            Screen<Interface_Mode_KingOfTheHill>("Mode_KingOfTheHill").Set("_prefab", _pointView);

            Networked<PlayerSpawnerOnline>("PlayerSpawner").Set("_playerPrefab", Assets.Player).Set("_cameraPrefab", Assets.SceneCamera);
            Make.Add<ChatServerHandler>("ChatServerHandler");
            Make.Add<RoomServerManager>("RoomServerManager");

            // Each team's spawn side: a health and an ammo pickup, a closet, and a training dummy on the other team's layer
            // (so this team's shots hit it) a few steps in front of the spawn points.
            foreach (var (team, side) in Teams)
            {
                float z = side * SpawnZ;
                foreach (var (type, x) in new[] { (PickupItemType.Health, 2f), (PickupItemType.Ammo, -2f) })
                {
                    var pickup = Networked<PickupItem>($"{type}Pickup_{team}", null, typeof(SphereCollider));
                    pickup.transform.position = new Vector3(x, 0.5f, z + 3f);
                    (pickup.GetComponent<SphereCollider>().isTrigger, pickup.GetComponent<SphereCollider>().radius) = (true, 1f);
                    pickup.GetComponent<Rigidbody>().isKinematic = true;
                    pickup.Set("_itemType", type).Set("_value", 50).Set("_isRespawn", true).Set("_timeToRespawn", 20f)
                        .Set("_mesh", Make.Object("Mesh", pickup.transform));
                }

                var closet = Networked<Closet>("Closet_" + team, null, typeof(BoxCollider));
                closet.transform.position = new Vector3(-6f, 1f, z);
                var invoker = Make.Object("Trigger", closet.transform, typeof(BoxCollider), typeof(TriggerInvoker));
                invoker.transform.localPosition = new Vector3(1.5f, 0f, 0f);
                (invoker.GetComponent<BoxCollider>().isTrigger, invoker.GetComponent<BoxCollider>().size) = (true, new Vector3(1.5f, 2f, 1.5f));
                invoker.GetComponent<TriggerInvoker>().Set("_closet", closet);

                var dummy = Networked<Enemy>("TrainingDummy_" + team, null, typeof(CapsuleCollider));
                dummy.gameObject.layer = team == TeamType.Blue ? Assets.SecondTeamLayer : Assets.FirstTeamLayer;
                dummy.transform.position = new Vector3(0f, 0.6f, z + 6f);
                var capsule = dummy.GetComponent<CapsuleCollider>();
                (capsule.radius, capsule.center) = (0.43f, new Vector3(0f, 0.43f, 0f));
                dummy.Set("_isTerpila", true).Set("_maxHealth", new FishNet.Object.Synchronizing.SyncVar<int>(1000))
                    .Set("CurrentHealth", new FishNet.Object.Synchronizing.SyncVar<int>(1000));
            }
        }

        /// <summary>A scene object with its own NetworkObject.</summary>
        static T Networked<T>(string name, Transform parent = null, params Type[] more) where T : Component
            => Make.Object(name, parent, more.Prepend(typeof(NetworkObject)).Append(typeof(T)).ToArray()).GetComponent<T>();

        /// <summary>A networked screen on its own canvas, which the game shows and hides.</summary>
        static T Screen<T>(string name) where T : NetworkBehaviour
        {
            Canvas canvas = Make.Canvas(name);
            canvas.gameObject.AddComponent<NetworkObject>();
            return canvas.gameObject.AddComponent<T>().Link("_canvas", canvas);
        }

        /// <summary>The indicator of one capture point, with its warning panel.</summary>
        static GameObject PointView()
        {
            GameObject view = Make.Prefab("CapturePointView", typeof(RectTransform), typeof(CapturePointUIElement));
            object warning = view.GetComponent<CapturePointUIElement>().Warnings;
            GameObject panel = Make.Object("Warning", view.transform, typeof(RectTransform));
            panel.SetActive(false);
            Make.Get<Component>(warning, "_text").transform.SetParent(panel.transform, false);
            warning.Set("_mainRoot", panel);
            return view;
        }

        static GameObject Solid(string name, Transform parent, Vector3 at, Vector3 size)
        {
            GameObject go = Make.Object(name, parent, typeof(BoxCollider));
            go.transform.localPosition = at;
            go.GetComponent<BoxCollider>().size = size;
            return go;
        }

        /// <summary>One map: its location (floor, spawn points, doors, team walls, camera points) and a mode object per match type.</summary>
        static GameLoopManager.MapList Map(MatchMapType type, Transform parent)
        {
            GameObject root = Make.Object(type.ToString(), parent);
            root.SetActive(false);
            var location = root.AddComponent<LocationData>();
            Solid("Floor", root.transform, new Vector3(0f, -0.5f, 0f), new Vector3(40f, 1f, 80f));
            // Each team's side: three spawn points in its spawn room (where a hero may be changed), the wall that closes the
            // room to the other team, a door in it, and a camera point above.
            var (spawns, walls, doors, cameras) = (new List<LocationData.LocationSpawnPoint>(), new List<LocationData.BlockingWallData>(),
                new List<Door>(), new List<Transform>());
            foreach (var (team, side) in Teams)
            {
                spawns.Add(new LocationData.LocationSpawnPoint { _teamType = team, _spawnPoints = new[] { -2f, 0f, 2f }
                    .Select(x => Marker<SpawnPoint>("SpawnPoint_" + team, root.transform, new Vector3(x, 0.6f, side * SpawnZ), team).transform).ToArray() });
                var area = Solid("SpawnArea_" + team, root.transform, new Vector3(0f, 2f, side * (SpawnZ + WallZ + 10f) / 2f), new Vector3(40f, 4f, SpawnZ - WallZ + 10f));
                area.GetComponent<BoxCollider>().isTrigger = true;
                area.AddComponent<TriggerPlaceBase>().Set("_teamType", team);
                walls.Add(new LocationData.BlockingWallData { _teamType = team, _blockingWalls = new[]
                    { Marker<BlockingWall>("Wall_" + team, root.transform, new Vector3(0f, 2f, side * WallZ), team, new Vector3(40f, 4f, 0.5f)).gameObject } });
                doors.Add(Networked<Door>("Door_" + team, root.transform));
                doors[^1].transform.localPosition = new Vector3(0f, 0f, side * WallZ);
                cameras.Add(Make.Object("CameraPoint_" + team, root.transform).transform);
                cameras[^1].localPosition = new Vector3(0f, 12f, side * (SpawnZ + 6f));
                cameras[^1].rotation = Quaternion.LookRotation(-cameras[^1].localPosition);
            }
            location.Set("_locationSpawnPoints", spawns.ToArray()).Set("_blockingWalls", walls.ToArray()).Set("_door", doors.ToArray())
                .Set("_cameraPoints", cameras.ToArray());

            var modes = new (MatchType type, Func<Transform, ModesManager_Base> make)[]
            {
                (MatchType.PointCapture, mode =>
                {
                    CapturePoint[] chain = new[] { -8f, 0f, 8f }.Select((z, i) => Point("Point" + i, mode, z)).ToArray();
                    return mode.gameObject.AddComponent<MultiCaptureManager>().Set("_blueTeamPoints", chain.Take(1).ToArray())
                        .Set("_centerPoint", chain[1]).Set("_yellowTeamPoints", chain.Skip(2).ToArray()).Set("_timeToEnd", type == MatchMapType.Building ? 12f : 180f).Set("_countRound", 2);
                }),
                (MatchType.HoldThePoint, mode => mode.gameObject.AddComponent<KingOfTheHillManager>()
                    .Set("_capturePoint", Point("Hill", mode, 0f)).Set("_timeToWin", 5f).Set("_countRound", 2)),
                (MatchType.DeathMatch, mode => mode.gameObject.AddComponent<DeathmatchManager>().Set("_countKillToEndRound", 10).Set("_countRound", 3)),
            };
            var infos = modes.Select(m =>
            {
                GameObject mode = Make.Object("Mode_" + m.type, root.transform, typeof(NetworkObject), typeof(LocationCollector));
                mode.SetActive(false);
                ModesManager_Base manager = m.make(mode.transform).Set("_timePrepare", 6f).Set("_timeWaitBtwRound", 2f);
                mode.GetComponent<LocationCollector>().Set("_locationData", location).Set("_modesManager", manager);
                return new GameLoopManager.MapInfo().Set("_matchTypeInfo", m.type).Set("_map", mode).Set("_locationSpawnPoints", mode.GetComponent<LocationCollector>());
            }).ToArray();
            return new GameLoopManager.MapList().Set("_mapType", type).Set("_rootObject", root).Set("_mapInfo", infos);
        }

        static T Marker<T>(string name, Transform parent, Vector3 at, TeamType team, Vector3? solid = null) where T : Component
        {
            GameObject go = solid.HasValue ? Solid(name, parent, at, solid.Value) : Make.Object(name, parent);
            go.transform.localPosition = at;
            return go.AddComponent<T>().Set("TeamType", team);
        }

        /// <summary>A capture point: a trigger area (kinematic body) reporting the team-layer players inside it.</summary>
        static CapturePoint Point(string name, Transform mode, float z)
        {
            GameObject go = Make.Object(name, mode, typeof(NetworkObject), typeof(BoxCollider), typeof(Rigidbody), typeof(TriggerEvent), typeof(CapturePoint));
            go.transform.localPosition = new Vector3(0f, 0f, z);
            var box = go.GetComponent<BoxCollider>();
            (box.isTrigger, box.size, box.center) = (true, new Vector3(6f, 4f, 6f), new Vector3(0f, 2f, 0f));
            go.GetComponent<Rigidbody>().isKinematic = true;
            return go.GetComponent<CapturePoint>().Set("_triggerEvent", go.GetComponent<TriggerEvent>()).Set("_pointName", name).Set("_captureTime", 2f);
        }
    }
}
