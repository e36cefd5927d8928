/*
 * Makes a Unity YieldInstruction usable as an observable. A coroutine yields the instruction, then
 * emits that same instruction once and completes.
 */
using UnityEngine;
using System;
using System.Collections;

using UniRx;

/// <summary>
/// UnityEngine.YieldInstructionをUniRxで使用するための、IObservableソース元提供ライブラリです。
/// </summary>
public static class ObservableYield
{
    /// <summary>
    /// UnityEngine.YieldInstructionから、IObservable (UntiyEngine.YieldInstruction)を生成します。
    /// 多くの場合は、YieldInstruction.ToObservableを使用します。
    /// </summary>
    public static IObservable<YieldInstruction> FromYieldInstruction(Func<YieldInstruction> instruction)
    {
        // The factory runs on each subscription, so every subscriber waits on its own fresh
        // instruction.
        return Observable.FromCoroutine<YieldInstruction>(observer => WrapYieldInstruction(instruction(), observer));
    }
    
	/// <summary>UnityEngine.YieldInstructionをラップするコルーチンを提供し、完了を通知します</summary>
	/// <param name="instruction">コルーチン</param>
	/// <param name="observer">UniRx監視オブジェクト</param>
    private static IEnumerator WrapYieldInstruction(YieldInstruction instruction, IObserver<YieldInstruction> observer)
    {

        yield return instruction;

        observer.OnNext(instruction);
        observer.OnCompleted();

    }
}
