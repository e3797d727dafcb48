/*
 * Asset storing a list of entries, each pairing a target material with extra tags and Substance
 * settings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MaterialDatabaseEntry : ScriptableObject
{
    public List<MaterialEntry> MaterialEntries;

    [Serializable]
    public class MaterialEntry
    {
        public List<string> AdditionalTags;
        public Material TargetMaterial;
        public SubstanceMaterialEntry  SubstanceMaterial;
        /// <summary>
        /// Skipped by serialization, so this result is lost whenever the asset reloads.
        /// </summary>
        [NonSerialized] public SubstanceGenerationResult SubstanceResult;
        
    }
    
}
