public enum LevelType { PvP, Normal }
