/*
 * Global map view that gives its Transform and two scroll view controllers, SimpleViewController
 * and TowersViewController.
 */
using UnityEngine;

namespace Assets.Mobile.Views.Base.Controls.MainScene.Map
{
    public interface IGlobalMapView
    {
        Transform GetTransform();
        IGlobalMapScrollViewController SimpleViewController { get; }
        IGlobalMapScrollViewController TowersViewController { get; }
    }
}
