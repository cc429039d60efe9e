/*
 * Builds the store UI in two steps. PreloadData, run as a coroutine, loads the catalog, element,
 * category and both rosette prefabs plus one icon prefab per IAPData item, one request after
 * another, and then sets PreLoadedData. CreateStore instantiates the catalog, keeps it across
 * scene loads and adds one localised category view per entry in k_iapCategoryTitles. Calling
 * PreloadData twice or CreateStore before preloading only logs an error and carries on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreFramework;
using UnityEngine;

namespace Goth
{
	public sealed class StoreFactory : Factory
	{
		public const string k_prefabPathStoreElement = "Prefabs/UI/Store/StoreUIElement";

		private const string k_prefabPathStoreUI = "Prefabs/UI/Store/StoreCatalogUI";

		private const string k_prefabPathCategory = "Prefabs/UI/Store/StoreCategory";

		/// <summary>
		/// Each of the five entries becomes one store category: the key is the IAP type it groups,
		/// the value the lookup key in the "Store" localisation table.
		/// </summary>
		private static readonly Dictionary<IAPType, string> k_iapCategoryTitles = new Dictionary<IAPType, string>
		{
			{
				IAPType.Pack,
				"StoreCategorySale"
			},
			{
				IAPType.Premium,
				"StoreCategoryPremium"
			},
			{
				IAPType.Grind,
				"StoreCategoryGrind"
			},
			{
				IAPType.IAPCharacter,
				"StoreCategoryCharacters"
			},
			{
				IAPType.Energy,
				"StoreCategoryEnergy"
			}
		};

		private bool m_preLoadedData;

		public bool PreLoadedData
		{
			get
			{
				return m_preLoadedData;
			}
		}

		public IEnumerator PreloadData()
		{
			if (m_preLoadedData)
			{
				Debug.LogError("Store data has already been loaded");
			}
			List<string> prefabsToLoad = new List<string>
			{
				k_prefabPathStoreUI,
				k_prefabPathStoreElement,
				k_prefabPathCategory,
				string.Format("Prefabs/UI/Store/Rosettes/{0}", "RosetteBestValue"),
				string.Format("Prefabs/UI/Store/Rosettes/{0}", "RosetteMostPopular")
			};
			// The as cast gives null if the loader registered for IAPData is not an IAPDataLoader,
			// and GetAllItems would then throw.
			IAPDataLoader dataLoader = GlobalDirector.Service<MetadataService>().GetLoader<IAPData>() as IAPDataLoader;
			List<IAPData> iapData = dataLoader.GetAllItems();
			foreach (IAPData iapItem in iapData)
			{
				// An IconName of Foo adds Prefabs/UI/Store/IAPIcons/Foo; items sharing an icon add
				// the same path more than once.
				string item = string.Format("Prefabs/UI/Store/IAPIcons/{0}", iapItem.m_iconPrefabName);
				prefabsToLoad.Add(item);
			}
			ResourceRequest loadRequest = null;
			// Each request is awaited with WaitUntil before the next starts, so loads run one at a
			// time and the flag is set only after the last finishes.
			foreach (string prefabPath in prefabsToLoad)
			{
				loadRequest = Resources.LoadAsync(prefabPath);
				yield return new WaitUntil(() => loadRequest.isDone);
			}
			m_preLoadedData = true;
		}

		public StoreUIController CreateStore()
		{
			if (!m_preLoadedData)
			{
				Debug.LogError("Store data has not been preloaded");
			}
			LocalisationService localisationService = GlobalDirector.Service<LocalisationService>();
			GameObject gameObject = ResourceUtils.LoadAndInstantiateGameObject("Prefabs/UI/Store/StoreCatalogUI");
			// DontDestroyOnLoad keeps the store object alive across scene changes.
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
			StoreUIView storeView = gameObject.GetComponentOrAssert<StoreUIView>();
			StoreUIController storeUIController = new StoreUIController(storeView);
			Dictionary<IAPType, StoreCategoryUIView> dictionary = new Dictionary<IAPType, StoreCategoryUIView>();
			foreach (KeyValuePair<IAPType, string> categoryTitle in k_iapCategoryTitles)
			{
				// Categories are parented under the view's CategoriesContainer and titled from the
				// "Store" table using the dictionary value as key.
				GameObject categoryObject = ResourceUtils.LoadAndInstantiateGameObject("Prefabs/UI/Store/StoreCategory", storeView.CategoriesContainer);
				StoreCategoryUIView categoryView = categoryObject.GetComponentOrAssert<StoreCategoryUIView>();
				string localisedText = localisationService.GetLocalisedText("Store", categoryTitle.Value);
				categoryView.Initialise(storeView, localisedText, categoryTitle.Key);
				dictionary.Add(categoryTitle.Key, categoryView);
			}
			// The type-to-category map is handed to the view only after every category exists.
			storeView.InitialiseCategories(dictionary);
			return storeUIController;
		}
	}
}
