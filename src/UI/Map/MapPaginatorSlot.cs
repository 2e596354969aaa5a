/*
 * A map paginator icon that shows a lock and tints itself with _lockedColor while its location is
 * not opened. It re-checks on every Missions quest emission. AddTo(this) ends the subscription
 * when the object is destroyed. With no location set, the icon is left untouched.
 */
using Network.Data.Map;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Map
{
    public class MapPaginatorSlot : MonoBehaviour
    {
        [SerializeField] private LocationItem _location;
        [SerializeField] private Color _lockedColor;
        [SerializeField] private Image _icon;
        [SerializeField] private Image _lock;

        private void Start()
        {
            if (_location == null)
            {
                return;
            }
            Missions.ObserveQuests()
                .Subscribe(_ => CheckLock())
                .AddTo(this);

            CheckLock();
        }

        private void CheckLock()
        {
            var isOpened = Missions.IsLocationOpened(_location.ResourceId);
            _lock.gameObject.SetActive(!isOpened);
            _icon.color = isOpened ? Color.white : _lockedColor;
        }
    }
}
