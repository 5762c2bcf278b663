/*
 * Indexes a set's modules for lookup by corner pattern. Each module is filed under the 4-bit key
 * of its corner flags in four rotations, both unflipped and flipped, giving eight entries per
 * module across the 16 lists. A symmetric module lands several times in the same list, which
 * raises its chance of being picked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModuleSet : MonoBehaviour
{
	public ModuleType moduleType;

	[SerializeField] public OrientedModuleList[] orientedModules = new OrientedModuleList[16];

	[ContextMenu("SetupOrientedModules")]
	public void SetupOrientedModules()
	{
		Module[] modules = GetComponentsInChildren<Module>();

		orientedModules = new OrientedModuleList[16];
		for (int i = 0; i < orientedModules.Length; i++)
		{
			orientedModules[i] = new OrientedModuleList();
		}

		foreach (Module module in modules)
		{
			for (int flip = 0; flip < 2; flip++)
			{
				bool flipBool = flip == 1;

				for (int i = 0; i < 4; i++)
				{
					// For rotation i, bit c reads corner (i+c)%4, mirrored to 3 minus that when
					// flipped. For example, i=1 unflipped reads corners 1, 2, 3, 0, and i=1
					// flipped reads 2, 1, 0, 3.
					int key = 0;
					for (int corner = 0, mult = 1; corner < 4; corner++)
					{
						int opCorner = (i + corner) % 4;
						if (flipBool)
						{
							opCorner = 3 - opCorner;
						}

						if (module.GetCornerAt(opCorner))
						{
							key += mult;
						}

						mult *= 2;
					}

					// Orientations 0..3 are unflipped and 4..7 flipped, matching
					// OrientedModule.flipped and the slot mapping in ModulePlacer.
					var osm = new OrientedModule { module = module, orientation = i + (flip * 4) };
					orientedModules[key].list.Add(osm);
				}
			}
		}
	}

	public enum ModuleType
	{
		Residential,
		Suburb,
		Water
	}


	[Serializable]
	public class OrientedModuleList
	{
		public List<OrientedModule> list = new List<OrientedModule>();
	}

	[Serializable]
	public struct OrientedModule
	{
		public Module module;
		public int orientation;

		public bool flipped => orientation > 3;
	}
}
