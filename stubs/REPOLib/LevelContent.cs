// Stands in for REPOLib.Objects.Sdk.LevelContent: a level and its room modules, filled by name by the plugin.
using System.Collections.Generic;
using UnityEngine;

namespace REPOLib.Objects.Sdk
{
    /// <summary>
    /// Only the level has a getter; the room module lists and the connect and block objects are
    /// never read here.
    /// </summary>
    public class LevelContent : ScriptableObject
    {
        private Level _level;
        private List<GameObject> _startRooms;
        private List<GameObject> _modulesNormal1;
        private List<GameObject> _modulesNormal2;
        private List<GameObject> _modulesNormal3;
        private List<GameObject> _modulesPassage1;
        private List<GameObject> _modulesPassage2;
        private List<GameObject> _modulesPassage3;
        private List<GameObject> _modulesDeadEnd1;
        private List<GameObject> _modulesDeadEnd2;
        private List<GameObject> _modulesDeadEnd3;
        private List<GameObject> _modulesExtraction1;
        private List<GameObject> _modulesExtraction2;
        private List<GameObject> _modulesExtraction3;
        private GameObject _connectObject;
        private GameObject _blockObject;

        public Level Level => _level;
    }
}
