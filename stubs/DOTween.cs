// Stand-in for the DOTween plug-in: the scripts import DG.Tweening and call nothing from it.
namespace DG.Tweening { }
