/*
 * A full display layout: one extended group, any number of mirror groups and any number of video
 * walls, each a Wall holding monitors. It is sent to and from the page as JSON.
 */
namespace ChromiumConcept.BusinessLayer.Models
{
    using System;
    using System.Collections.Generic;
    using Util;

    public class Preset
    {
        /// <summary>
        /// Every new instance gets a fresh GUID. _AutoOpenLicense is computed from the license
        /// state at construction, so deserialized JSON keeps that value unless it supplies its own.
        /// </summary>
        public string _Guid { get; set; } = Guid.NewGuid().ToString();
        public string _Title { get; set; } = "";
        public Wall _ExtendedGroup { get; set; } = new Wall();
        public List<Wall> _MirrorGroups { get; set; } = new List<Wall>();
        public List<Wall> _VideoWalls { get; set; } = new List<Wall>();
        public bool _AutoOpenLicense { get; set; } = !CustomerProperties.IsValid();

        public static Preset GetEmptyPreset()
        {
            return new Preset();
        }

        /// <summary>
        /// Searches the extended group first, then each mirror group, then each video wall, and
        /// returns the first monitor whose Id matches exactly. With duplicate Ids the earliest in
        /// that order wins, and null means no match.
        /// </summary>
        public Monitor GetMonitor(string monitorId)
        {
            Monitor monitor;

            //Extended
            for (int i = 0; i < _ExtendedGroup.Monitors.Count; i++)
            {
                monitor = _ExtendedGroup.Monitors[i];
                if (monitor.Id == monitorId)
                {
                    return _ExtendedGroup.Monitors[i];
                }
            }

            //Mirror
            for (var i = 0; i < _MirrorGroups.Count; i++)
            {
                for (var j = 0; j < _MirrorGroups[i].Monitors.Count; j++)
                {
                    monitor = _MirrorGroups[i].Monitors[j];
                    if (monitor.Id == monitorId)
                    {
                        return _MirrorGroups[i].Monitors[j];
                    }
                }
            }

            //Video walls
            for (var i = 0; i < _VideoWalls.Count; i++)
            {
                for (var j = 0; j < _VideoWalls[i].Monitors.Count; j++)
                {
                    monitor = _VideoWalls[i].Monitors[j];
                    if (monitor.Id == monitorId)
                    {
                        return _VideoWalls[i].Monitors[j];
                    }
                }
            }
            return null;
        }
    }
}
