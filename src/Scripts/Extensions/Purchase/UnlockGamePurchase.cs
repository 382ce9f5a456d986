/*
 * Handles the store's "game.unlock" product by marking the game as unlocked in the persistent game
 * data. The store layer calls GetProcessedProducts to learn which product code to route here, then
 * ProcessPurchase for each purchase or restore. DoUnlock stores the flag, finalizes the
 * transaction, reports a statistics event and raises GameInfo.GameUnlocked.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tornevio.Purchase;

public class UnlockGamePurchase : IPurchaseHandler
{
    #region IPurchaseHandler implementation

    IEnumerable<string> IPurchaseHandler.GetProcessedProducts ()
    {
        return new string[]{ "game.unlock" };
    }

    void IPurchaseHandler.ProcessPurchase (string inGameProduct, ProcessPurchaseMode mode, Action finalizeTransaction)
    {
        // Any other product code is ignored, and its transaction is not finalized here.
        if( inGameProduct == "game.unlock" )
            DoUnlock( mode, finalizeTransaction );
    }

    #endregion

    /// <summary>
    /// Calling this more than once is harmless: once the game counts as unlocked, later calls only
    /// finalize the transaction. The game also counts as unlocked when
    /// GameInfo.UsePurchasableUnlock is off.
    /// </summary>
    public static void DoUnlock( ProcessPurchaseMode mode, Action finalizeTransaction )
    {
        if( !GameInfo.Instance.GameIsUnlocked )
        {
            Debug.Log( "Game is unlocked !" );

            // The flag is stored before the transaction is finalized, so a finalized purchase is
            // not left without its stored unlock.
            GameInfo.Instance.ModifyGameData( ( data ) => data.LevelsUnlocked = true );
            if( finalizeTransaction != null )
                finalizeTransaction();

            // Any mode other than Purchasing is reported as a restore.
            if( mode == ProcessPurchaseMode.Purchasing )
                StatManager.Instance.SimpleEvent( "GameUnlockedAfterPurchase" );
            else
                StatManager.Instance.SimpleEvent( "GameUnlockedAfterRestore" );



            GameInfo.GameUnlocked.Call();
        }
        else if( finalizeTransaction != null )
            finalizeTransaction();
    }
}
