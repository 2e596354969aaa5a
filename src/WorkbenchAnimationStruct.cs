using System;

namespace Room
{
    /// <summary>
    /// Working animation of a workbench and the one its worker plays with it
    /// </summary>
    [Serializable]
    public struct WorkbenchAnimationStruct
    {
        public string WorkbenchAnim;
        public string WorkerAnim;
        public bool Repeatable;
    }
}
