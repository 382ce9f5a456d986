// Stand-in placeholder for the Unity plugins; replaced by the plugin folders.
namespace Plugins { }
