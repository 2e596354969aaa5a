/*
 * Holds the decoration and workbench records that make up a storage patch.
 */
using System;
using System.Collections.Generic;

namespace LastHero.Network.Data
{
    [Serializable]
    public class StoragePatchData
    {
        public List<DecorationItemData> decorations;
        public List<WorkbenchData> workbenches;
    }
}
