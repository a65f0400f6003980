/*
 * Lets event arguments carry a chain back to the arguments of an enclosing event, and uses that
 * chain to spot re-entry. Each of the four argument classes stores a handler, a sender and an
 * optional inner ILoopDetectEventArgs, and its IsLooping forwards to LoopDetect.IsLooping. That
 * method takes the sender and handler of the outermost arguments and walks the inner chain. A link
 * with the same sender and the same handler means that pair already appears further in, and counts
 * as a loop.
 */
using System;

namespace SharedLibrary.Tool
{
    /// <summary>
    /// ループ判定
    /// </summary>
    public static class LoopDetect
    {
        /// <summary>
        /// ループしているかどうかの判定
        /// </summary>
        /// <param name="innerLoopDetectEventArgs">判定対象の引数</param>
        /// <returns>ループしているかどうか</returns>
        public static bool IsLooping(ILoopDetectEventArgs innerLoopDetectEventArgs)
        {
            // Without an inner link there is nothing earlier to compare against, so a null
            // argument or a chain of length one is never reported as a loop.
            if ( innerLoopDetectEventArgs == null ||
                 innerLoopDetectEventArgs.InnerLoopDetectEventArgs == null) { return false; }
            // The outer arguments' own pair is the probe, and the search starts at the first inner
            // link, so the outer arguments are never compared with themselves.
            return IsLooping(innerLoopDetectEventArgs.InnerLoopDetectEventArgs, innerLoopDetectEventArgs.Sender, innerLoopDetectEventArgs.EventHandler);
        }


        /// <summary>
        /// ループしているかどうかの判定
        /// </summary>
        /// <param name="innerLoopDetectEventArgs">内部LoopDetectEventArgs</param>
        /// <param name="sender">送信元</param>
        /// <param name="eventHandler">イベントハンドラ</param>
        /// <returns>ループしているかどうか</returns>
        private static bool IsLooping(ILoopDetectEventArgs innerLoopDetectEventArgs, object sender, Delegate eventHandler)
        {
            // Sender is compared by reference, and the handler comparison uses Delegate's equality
            // operator, so two delegates with the same target and method count as the same
            // handler. Example: in the chain args3(A, H) → args2(B, H2) → args1(A, H), the walk
            // passes args2 and finds A and H at args1, returning true.
            if (sender == innerLoopDetectEventArgs.Sender && 
                eventHandler == innerLoopDetectEventArgs.EventHandler) { return true; }
            // Reaching the innermost link without a match means no loop.
            if (innerLoopDetectEventArgs.InnerLoopDetectEventArgs == null) { return false; }
            // Moves one link inward, still comparing the same sender and handler with each link
            // further in. Recursion depth equals chain length.
            return IsLooping(innerLoopDetectEventArgs.InnerLoopDetectEventArgs, sender, eventHandler);
        }

    }




    /* PropertyChanging
     ***********************************************************************/
    #region

    /// <summary>
    /// PropertyChangingの引数に戻り値を設定可能にした独自イベント引数.
    /// </summary>
    public class LPropertyChangingEventArgs : PropertyChangingEventArgs, 
                                              ILoopDetectEventArgs
    {
        /// <summary>
        /// 新値を指定してPropertyChangingEventArgsクラスの新しいインスタンスを初期化します.
        /// </summary>
        /// <param name="newValue">新しい値</param>
        /// <param name="innerLoopDetectEventArgs">ネスト基点のイベント種別</param>
        /// <param name="eventHandler">イベントハンドラ</param>
        /// <param name="sender">送信元</param>
        public LPropertyChangingEventArgs( Object newValue, Delegate eventHandler, Object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
            : base(newValue)
        {
            // The three values are only set here, and the properties have private setters, so the
            // chain is fixed once the arguments exist.
            this.EventHandler              = eventHandler;
            // Together with eventHandler, this forms the pair compared against inner links.
            this.Sender = sender;
            // A null here ends the chain, so IsLooping on these arguments returns false.
            this.InnerLoopDetectEventArgs  = innerLoopDetectEventArgs;
        }



        /// <summary>
        /// イベントハンドラの取得
        /// </summary>
        public Delegate EventHandler             { get; private set; }

        /// <summary>
        /// 送信元の取得
        /// </summary>
        public Object   Sender { get; private set; }

        /// <summary>
        /// ネスト元引数の取得
        /// </summary>
        public ILoopDetectEventArgs InnerLoopDetectEventArgs    { get; private set; }


        /// <summary>
        /// ループ監視
        /// </summary>
        /// <returns>ループしているかどうか</returns>
        public bool IsLooping()
        {
            // Checks this instance as the outermost link of the chain.
            return LoopDetect.IsLooping(this);
        }
    }


    /// <summary>
    /// PropertyChangingの引数に戻り値を設定可能にした独自イベント引数.
    /// </summary>
    public class LPropertyChangingCancelEventArgs : PropertyChangingCancelEventArgs, 
                                                    ILoopDetectEventArgs
    {
        /// <summary>
        /// 新値を指定してPropertyChangingCancelEventArgsクラスの新しいインスタンスを初期化します.
        /// </summary>
        /// <param name="newValue">新しい値</param>
        /// <param name="innerLoopDetectEventArgs">ネスト基点のイベント種別</param>
        /// <param name="eventHandler">イベントハンドラ</param>
        /// <param name="sender">送信元</param>
        public LPropertyChangingCancelEventArgs(Object newValue, Delegate eventHandler, Object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
            : base(newValue)
        {
            // The inner link may be any ILoopDetectEventArgs, so one chain can mix the four
            // argument classes.
            this.EventHandler             = eventHandler;
            this.Sender = sender;
            this.InnerLoopDetectEventArgs = innerLoopDetectEventArgs;
        }



        /// <summary>
        /// イベントハンドラの取得
        /// </summary>
        public Delegate EventHandler            { get; private set; }

        /// <summary>
        /// 送信元
        /// </summary>
        public Object   Sender { get; private set; }

        /// <summary>
        /// ネスト基点のイベント種別の取得
        /// </summary>
        public ILoopDetectEventArgs InnerLoopDetectEventArgs   { get; private set; }


        /// <summary>
        /// ループ監視
        /// </summary>
        /// <returns>ループしているかどうか</returns>
        public bool IsLooping()
        {
            // Compares this instance's sender and handler against each inner link, as the other
            // classes do.
            return LoopDetect.IsLooping(this);
        }
    }

    #endregion


    /* PropertyChanged
     ***********************************************************************/
    #region

    /// <summary>
    /// PropertyChange に追加で引数に戻り値を設定可能にした独自イベント引数
    /// </summary>
    public class LPropertyChangedEventArgs : PropertyChangedEventArgs, 
                                             ILoopDetectEventArgs
    {

        /// <summary>
        /// 変更前の値を指定してPropertyChangedExEventArgsクラスの新しいインスタンスを初期化します.
        /// </summary>
        /// <param name="oldValue">変更前の値</param>
        /// <param name="innerLoopDetectEventArgs">ネスト基点のイベント種別</param>
        /// <param name="eventHandler">イベントハンドラ</param>
        /// <param name="sender">送信元</param>
        public LPropertyChangedEventArgs(Object oldValue, Delegate eventHandler, Object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
            : base(oldValue)
        {
            // oldValue goes to the base constructor, and the other three values feed only the loop
            // check.
            this.EventHandler              = eventHandler;
            this.Sender = sender;
            this.InnerLoopDetectEventArgs  = innerLoopDetectEventArgs;
        }



        /// <summary>
        /// イベントハンドラの取得
        /// </summary>
        public Delegate EventHandler             { get; private set; }

        /// <summary>
        /// 送信元の取得
        /// </summary>
        public Object   Sender       { get; private set; }

        /// <summary>
        /// ネスト元引数の取得
        /// </summary>
        public ILoopDetectEventArgs InnerLoopDetectEventArgs    { get; private set; }


        /// <summary>
        /// ループ監視
        /// </summary>
        /// <returns>ループしているかどうか</returns>
        public bool IsLooping()
        {
            // Only the senders and handlers along the chain take part, and property values play no
            // role.
            return LoopDetect.IsLooping(this);
        }

    }
    #endregion


    /* CollectionChanging
     ***********************************************************************/
    #region

    /// <summary>
    /// Changeに引数に渡されるイベント引数に戻り値を設定可能にした独自イベント
    /// </summary>
    public class LCollectionChangingEventArgs : CollectionChangingEventArgs, 
                                                ILoopDetectEventArgs
    {

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="eventHandler">イベントハンドラ</param>
        /// <param name="sender">送信元</param>
        /// <param name="innerLoopDetectEventArgs">ネスト基点のイベント種別</param>
        public LCollectionChangingEventArgs(Delegate eventHandler, Object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
        {
            // This overload passes nothing to the base constructor, so only the loop-detection
            // values are set here.
            this.EventHandler              = eventHandler;
            this.Sender = sender;
            this.InnerLoopDetectEventArgs  = innerLoopDetectEventArgs;
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="action">アクション</param>
        /// <param name="changedItems">互換用プロパティ</param>
        /// <param name="innerLoopDetectEventArgs">ネスト基点のイベント種別</param>
        /// <param name="eventHandler">イベントハンドラ</param>
        /// <param name="sender">送信元</param>
        public LCollectionChangingEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction action, System.Collections.ICollection changedItems, Delegate eventHandler, Object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
            : base(action, changedItems)
        {
            // action and changedItems go to the base constructor, and the loop-detection values
            // are stored after it.
            this.EventHandler              = eventHandler;
            this.Sender = sender;
            this.InnerLoopDetectEventArgs  = innerLoopDetectEventArgs;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="action">コレクションの変更アクション</param>
        /// <param name="newItems">新しい項目</param>
        /// <param name="oldItems">古い項目</param>
        /// <param name="innerLoopDetectEventArgs">内部監視用</param>
        /// <param name="eventHandler">イベントハンドラ</param>
        /// <param name="sender">送信元</param>
        public LCollectionChangingEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction action, System.Collections.ICollection newItems, System.Collections.ICollection oldItems, Delegate eventHandler, Object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
            : base(action, newItems, oldItems)
        {
            // action, newItems and oldItems go to the base constructor unchanged.
            this.EventHandler              = eventHandler;
            this.Sender = sender;
            this.InnerLoopDetectEventArgs  = innerLoopDetectEventArgs;
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="changedItems">互換用プロパティ</param>
        /// <param name="innerLoopDetectEventArgs">ネスト基点のイベント種別</param>
        /// <param name="eventHandler">イベントハンドラ</param>
        /// <param name="sender">送信元</param>
        public LCollectionChangingEventArgs(System.Collections.ICollection changedItems, Delegate eventHandler, Object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
            : base(changedItems)
        {
            // changedItems alone goes to the base constructor.
            this.EventHandler              = eventHandler;
            this.Sender = sender;
            this.InnerLoopDetectEventArgs  = innerLoopDetectEventArgs;
        }

        #endregion


        /// <summary>
        /// イベントハンドラの取得.
        /// </summary>
        public Delegate EventHandler             { get; private set; }

        /// <summary>
        /// 送信元
        /// </summary>
        public Object   Sender { get; private set; }

        /// <summary>
        /// ネスト基点のイベント種別の取得
        /// </summary>
        public ILoopDetectEventArgs InnerLoopDetectEventArgs    { get; private set; }


        /// <summary>
        /// ループ監視
        /// </summary>
        /// <returns>ループしているかどうか</returns>
        public bool IsLooping()
        {
            // Returns false when the constructor was given no inner link.
            return LoopDetect.IsLooping(this);
        }
    }
    #endregion
}
