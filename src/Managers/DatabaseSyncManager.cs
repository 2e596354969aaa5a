/*
 * Fetches three resource databases from the server, 0.1 seconds apart and without waiting for
 * replies. Each result is stored where the game reads it, and then a Synced event is raised for
 * that type. Errors are ignored, and calling Init again stops a sync in progress and restarts it.
 */
using System.Collections;
using ExEvent;
using LastHero.Network;
using LastHero.Network.Data;
using UnityEngine;

namespace Managers
{
	public class DatabaseSyncManager : MonoBehaviour
	{
		public void Init()
		{
			StopAllCoroutines();
			StartCoroutine(Sync());
		}
		
		private IEnumerator Sync()
		{
			NetworkManager.Api.RequestResourceDatabase<ChestResource>(ChestResource.GetMetaGuid(), data =>
			{
				UniformItemDatabase.Instance.ChestDatabase.Refresh(data);
				DatabaseManagerEvents.Synced<ChestResource>.Call(data);
			}, (code, msg) =>
			{
			});
			
			yield return new WaitForSeconds(0.1f);
			
			NetworkManager.Api.RequestResourceDatabase<IAPTableResource>(IAPTableResource.GetMetaGuid(), data =>
			{
				// Only the first entry of the returned database is used, and this needs
				// MyIAPManager.Init to have run so that Instance is set.
				IAP.MyIAPManager.Instance.UpdateIAPTable(data.database[0]);
				DatabaseManagerEvents.Synced<IAPTableResource>.Call(data);
			}, (code, msg) =>
			{
			});
			
			yield return new WaitForSeconds(0.1f);
			
			NetworkManager.Api.RequestResourceDatabase<WorkbenchResource>(WorkbenchResource.GetMetaGuid(), data =>
			{
				UniformItemDatabase.Instance.Workbenches.Refresh(data);
				DatabaseManagerEvents.Synced<WorkbenchResource>.Call(data);
			}, (code, msg) =>
			{
			});
		}
	}
}
