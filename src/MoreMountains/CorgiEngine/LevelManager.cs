using DG.Tweening;
using Goth.Serialisables;
using Goth.Streaming;
using MoreMountains.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;
using CoreFramework;
using Goth;

namespace MoreMountains.CorgiEngine

{
    /// <summary>
    /// Add this class to a scene and it'll handle the player, the checkpoints and the respawns of your level
    /// </summary>
    [AddComponentMenu("Corgi Engine/Managers/Level Manager")]
    public class LevelManager : Singleton<LevelManager>
    {
        public float RespawnDelay = 2f;

        [Header("Intro and Outro durations")]
        [Space(10)]
        /// the duration (in seconds) of the fade to black at the start of the level
        public float IntroFadeDuration = 1f;
        public float OutroFadeDuration = 1f;

        [Header("Level Bounds")]
        [Space(10)]
        /// A Bounds object to represent the bounds the camera can move in
        public Bounds LevelBounds = new Bounds(Vector3.zero, Vector3.one * 10);


        [ReadOnly]
        public CheckPoint CurrentCheckPoint;

        protected DateTime _started;

        public TimeSpan RunningTime { get { return DateTime.UtcNow - _started; } }
        public Character Player { get; protected set; }
        public List<CheckPoint> Checkpoints { get; protected set; }


        protected Goth.AnalyticsService m_analyticsService;

        /// <summary>
        /// Initialises our level
        /// </summary>
        public void Initialise()
        {
            _started = DateTime.UtcNow;
            // Must be fetched before the checkpoint loop, because SetCurrentCheckpoint logs
            // through this service.
            m_analyticsService = GlobalDirector.Service<Goth.AnalyticsService>();

            // Only checkpoints active at this moment are collected; any added later are never
            // assigned objects or respawned.
            Checkpoints = FindObjectsOfType<CheckPoint>().ToList();

            // Set first checkpoint
            foreach (CheckPoint checkpoint in Checkpoints)
            {
                // Reads import data set in CheckPoint.Initialise, so every checkpoint must be
                // initialised first. If no checkpoint has index 1, CurrentCheckPoint stays unset.
                if (checkpoint.m_importData.m_index == 1)
                {
                    SetCurrentCheckpoint(checkpoint);
                    return;
                }
            }
        }

        // Connects all checkpoints and objects together
        protected void CheckpointAssignment()
        {
            // Get Respawnable objects
            Respawnable[] level_objects =
                FindObjectsOfType<MonoBehaviour>().OfType<Respawnable>().ToArray();

            // Every object is tested against every area, so an object inside two overlapping areas
            // is registered with both and respawns once for each matching checkpoint.
            foreach (CheckPoint checkpoint in Checkpoints)
            {
                foreach (Respawnable respawn in level_objects)
                {
                    // Ignore objects with supplied data
                    bool ignore = DoesObjectIgnoreCheckpoints(respawn);
                    if (ignore == false)
                    {
                        // Assign checkpoint to platforms
                        Vector3 worldPosition = ((MonoBehaviour)respawn).transform.position;
                        if (checkpoint.m_importData.m_area.OverlapPoint(worldPosition))
                        {
                            checkpoint.AssignObjectToCheckPoint(respawn);
                        }
                    }
                }
            }

            // Turn off area colliders
            foreach (CheckPoint cp in Checkpoints)
            {
                // Disabled only after every object has been tested, because the areas are needed
                // for the OverlapPoint checks above.
                cp.m_importData.m_area.enabled = false;
            }
        }

        /// <summary>
        /// Checks the appropriate import data component to determine if the object should be ignored by checkpoints
        /// </summary>
        private bool DoesObjectIgnoreCheckpoints(Respawnable respawnable)
        {
            
            // Check candidates
            ReactivePlatformImportData importData =
                ((MonoBehaviour)respawnable).gameObject.GetComponentInParent<ReactivePlatformImportData>();

            // The first import type found decides, in this order: a ReactivePlatformImportData
            // anywhere up the hierarchy wins over a nearer ObstacleImportData. Objects with none
            // of the three are assigned.
            if (importData != null)
            {
                return importData.m_ignoreCheckpointAreas;
            }

            ObstacleImportData obstacleImportData =
                ((MonoBehaviour)respawnable).gameObject.GetComponentInParent<ObstacleImportData>();

            if (obstacleImportData != null)
            {
                return obstacleImportData.m_ignoreCheckpointAreas;
            }

            SwitchImportData switchImportData =
                ((MonoBehaviour)respawnable).gameObject.GetComponentInParent<SwitchImportData>();

            if (switchImportData != null)
            {
                return switchImportData.m_ignoreCheckpointAreas;
            }

            return false;
        }
             
        /// <summary>
        /// At update, restarts the running time while there's a player
        /// </summary>
        public virtual void Update()
        {
            if (Player == null)
            {
                return;
            }
            _started = DateTime.UtcNow;
        }
        
        /// <summary>
        /// Sets the new checkpoint at which the player will respawn
        /// </summary>
        /// <param name="newCheckPoint">New check point.</param>
        public virtual void SetCurrentCheckpoint(CheckPoint newCheckPoint)
        {
            CurrentCheckPoint = newCheckPoint;
            // Logs Index, which is copied from the import data in CheckPoint.Initialise.
            m_analyticsService.LogParameter("checkPointID", newCheckPoint.Index);
        }

        /// <summary>
        /// Gets this level's current checkpoint.
        /// </summary>
        /// <returns>The current checkpoint.</returns>
        public virtual CheckPoint GetCurrentCheckpoint()
        {
            return CurrentCheckPoint;
        }
        
        public void SoloModeRespawn()
        {
            RespawnPlayer(CurrentCheckPoint, Player);
            // Running time restarts from the respawn, not from the level start.
            _started = DateTime.UtcNow;
        }

        // Helper logic for respawns, so we can reuse them for both coop and solo mode
        private void RespawnPlayer(CheckPoint targetCheckpoint, Character player)
        {
            // assign player to respawn position    
            targetCheckpoint.SpawnPlayer(player);
            
            foreach (CheckPoint checkpoint in Checkpoints)
            {
                // Compares import indices, not list order: objects from the target checkpoint
                // onward are reset, and those behind it keep their state. With target index 3,
                // checkpoints 3, 4, 5 respawn and 1, 2 do not.
                if (checkpoint.m_importData.m_index >= targetCheckpoint.m_importData.m_index)
                {
                    checkpoint.RespawnObjects();
                }
            }
        }

        public void AddPlayer(Character newPlayer)
        {
            Player = newPlayer;
            // Assignment runs when the player is added, so checkpoints must already be initialised
            // with their import data and areas.
            CheckpointAssignment();
        }
    }
}
