/*
 * Builds level helpers from prefabs. Each Create method loads and instantiates a resource prefab
 * under a parent transform. It then takes the required view component from the new object and
 * wraps that view in a new controller entity bound to the given local director. The mystery box
 * variant also looks up its metadata record by the ID stored on the import marker.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class AssistantFactory : Factory
    {
        public const string k_prefabPathBouncer = "Prefabs/Assistants/Bouncer";
        public const string k_prefabPathMysteryBox = "Prefabs/Assistants/MysteryBox";

        public BouncerController CreateBouncer(LocalDirector localDirector, Transform parentTransform)
        {
            GameObject subject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathBouncer, parentTransform);

            BouncerView view = subject.GetComponentOrAssert<BouncerView>();

            BouncerController bouncer = new BouncerController(localDirector, view);

            return bouncer;
        }

        public MysteryBoxController CreateMysteryBox(LocalDirector localDirector, LevelController levelController, MysteryBoxImportData importData)
        {
            GameObject subject = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathMysteryBox, importData.transform);

            MysteryBoxView view = subject.GetComponentOrAssert<MysteryBoxView>();
            // The ID on the import marker selects the MysteryBoxData record, and the box is
            // parented under that marker's own transform.
            var mysteryBoxData = GlobalDirector.Service<MetadataService>().GetLoader<MysteryBoxData>().GetItem(importData.m_mysteryBoxID);
            var mysteryBox = new MysteryBoxController(localDirector, levelController, view, mysteryBoxData);

            return mysteryBox;
        }
    }
}
