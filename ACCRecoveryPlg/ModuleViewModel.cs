/*
 * Holds two ICollectionView properties, one for content modules and one for manual modules.
 */
using System.ComponentModel;

namespace Alririo.CareCenter.ACCRecoveryPlg
{
    public class ModuleViewModel
    {
        public ICollectionView ContentModules { get; set; }
        public ICollectionView ManualModules { get; set; }
    }
}
