/*
 * Event data for property and collection change notifications. The three plain collection classes
 * (changing, changing-cancel and changed) follow the same constructor rules. The parameterless
 * form means Reset. One form takes Add or Remove with one collection, one takes Replace or Move
 * with equal-sized new and old collections, and one takes a single collection for Move. Each
 * constructor validates its arguments before setting Action, NewItems and OldItems. The two
 * L-prefixed classes extend the cancel and changed variants: they pass the collection arguments to
 * the matching base constructor, also keep a handler delegate, a sender and an inner
 * ILoopDetectEventArgs, and have IsLooping hand the instance to LoopDetect. The property classes
 * carry a single new or old value.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace SharedLibrary.Tool
{
    #region L系ループ判定

    /// <summary>
    /// Sharedに定義したCollectionChangingCancelEventArgsの生成方法でループ判定機能を追加したもの。
    /// </summary>
    public class LCollectionChangingCancelEventArgs : CollectionChangingCancelEventArgs, ILoopDetectEventArgs
    {
        #region コンストラクタ

        /// <summary>
        /// コレクションに対するReset操作のイベントを表すオブジェクトを作成する。
        /// </summary>
        /// <param name="eventHandler">イベントハンドラを指定する。</param>
        /// <param name="sender">送信元を指定する。</param>
        /// <param name="innerLoopDetectEventArgs">InnerLoopDetectEventArgsプロパティに指定する値。</param>
        public LCollectionChangingCancelEventArgs(Delegate eventHandler, object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
        {
            // The parameterless base constructor runs first, so Action is Reset and NewItems and
            // OldItems stay null. None of these three values is checked, so nulls are stored as
            // given.
            EventHandler = eventHandler;
            Sender = sender;
            InnerLoopDetectEventArgs = innerLoopDetectEventArgs;
        }

        /// <summary>
        /// 引数ありのコレクション追加、削除、移動のイベントを表すオブジェクトを作成する。
        /// </summary>
        /// <param name="action">追加、削除、移動を行ったことを示すNotifyCollectionChangedActionの定数。</param>
        /// <param name="changedItems">追加、削除、移動されたオブジェクージョン。</param>
        /// <param name="eventHandler">イベントハンドラを指定する。</param>
        /// <param name="sender">送信元を指定する。</param>
        /// <param name="innerLoopDetectEventArgs">InnerLoopDetectEventArgsプロパティに指定する値。</param>
        public LCollectionChangingCancelEventArgs(NotifyCollectionChangedAction action, ICollection changedItems, Delegate eventHandler, object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
            : base(action, changedItems)
        {
            // The base constructor has already thrown if the action is not Add or Remove or the
            // collection is null or empty. In that case none of these properties is ever set.
            EventHandler = eventHandler;
            Sender = sender;
            InnerLoopDetectEventArgs = innerLoopDetectEventArgs;
        }

        /// <summary>
        /// 置換を表すオブジェクトを作成する。
        /// </summary>
        /// <param name="action">置換を行ったことを示すNotifyCollectionChangedActionの定数。</param>
        /// <param name="newItems">置換後のオブジェクージョン。</param>
        /// <param name="oldItems">置換前のオブジェクージョン。</param>
        /// <param name="eventHandler">イベントハンドラを指定する。</param>
        /// <param name="sender">送信元を指定する。</param>
        /// <param name="innerLoopDetectEventArgs">InnerLoopDetectEventArgsプロパティに指定する値。</param>
        public LCollectionChangingCancelEventArgs(NotifyCollectionChangedAction action, ICollection newItems, ICollection oldItems, Delegate eventHandler, object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
            : base(action, newItems, oldItems)
        {
            // Reaching this line means the base accepted Replace or Move with non-empty new and
            // old collections of equal Count.
            EventHandler = eventHandler;
            Sender = sender;
            InnerLoopDetectEventArgs = innerLoopDetectEventArgs;
        }

        /// <summary>
        /// 単一アイテムの移動を表すオブジェクトを作成する。
        /// </summary>
        /// <param name="changedItems">移動後のオブジェクージョン。</param>
        /// <param name="eventHandler">イベントハンドラを指定する。</param>
        /// <param name="sender">送信元を指定する。</param>
        /// <param name="innerLoopDetectEventArgs">InnerLoopDetectEventArgsプロパティに指定する値。</param>
        public LCollectionChangingCancelEventArgs(ICollection changedItems, Delegate eventHandler, object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
            : base(changedItems)
        {
            // The base has fixed Action to Move and stored the same collection object as both
            // NewItems and OldItems.
            EventHandler = eventHandler;
            Sender = sender;
            InnerLoopDetectEventArgs = innerLoopDetectEventArgs;
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// イベントハンドラを取得する。
        /// </summary>
        public Delegate EventHandler { get; private set; }

        /// <summary>
        /// 送信元を取得する。
        /// </summary>
        public object Sender { get; private set; }

        /// <summary>
        /// 内部のインスタンスのループ判定パラメータを取得する。
        /// </summary>
        public ILoopDetectEventArgs InnerLoopDetectEventArgs { get; private set; }

        #endregion

        #region メソッド

        /// <summary>
        /// ループ判定を行う。
        /// </summary>
        /// <returns>
        /// ループしている場合はtrue。
        /// </returns>
        public bool IsLooping()
        {
            // Passes this instance to LoopDetect.IsLooping and returns its answer unchanged. This
            // object keeps no state for the check beyond the three values stored at construction.
            return LoopDetect.IsLooping(this);
        }

        #endregion
    }
    #endregion

    #region L系ループ判定

    /// <summary>
    /// Sharedに定義したCollectionChangedEventArgsの生成方法でループ判定機能を追加したもの。
    /// </summary>
    public class LCollectionChangedEventArgs : CollectionChangedEventArgs, ILoopDetectEventArgs
    {
        #region コンストラクタ

        /// <summary>
        /// コレクションに対するReset操作のイベントを表すオブジェクトを作成する。
        /// </summary>
        /// <param name="eventHandler">イベントハンドラを指定する。</param>
        /// <param name="sender">送信元を指定する。</param>
        /// <param name="innerLoopDetectEventArgs">InnerLoopDetectEventArgsプロパティに指定する値。</param>
        public LCollectionChangedEventArgs(Delegate eventHandler, object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
        {
            // Like the changing-cancel variant, this Reset form leaves NewItems and OldItems null
            // and stores handler, sender and inner arguments without checks.
            EventHandler = eventHandler;
            Sender = sender;
            InnerLoopDetectEventArgs = innerLoopDetectEventArgs;
        }

        /// <summary>
        /// 引数ありのコレクション追加、削除、移動のイベントを表すオブジェクトを作成する。
        /// </summary>
        /// <param name="action">追加、削除、移動を行ったことを示すNotifyCollectionChangedActionの定数。</param>
        /// <param name="changedItems">追加、削除、移動されたオブジェクージョン。</param>
        /// <param name="eventHandler">イベントハンドラを指定する。</param>
        /// <param name="sender">送信元を指定する。</param>
        /// <param name="innerLoopDetectEventArgs">InnerLoopDetectEventArgsプロパティに指定する値。</param>
        public LCollectionChangedEventArgs(NotifyCollectionChangedAction action, ICollection changedItems, Delegate eventHandler, object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
            : base(action, changedItems)
        {
            // Base validation runs first, so an Add/Remove event with a missing or empty
            // collection throws before the loop-detection values are recorded.
            EventHandler = eventHandler;
            Sender = sender;
            InnerLoopDetectEventArgs = innerLoopDetectEventArgs;
        }

        /// <summary>
        /// 置換を表すオブジェクトを作成する。
        /// </summary>
        /// <param name="action">置換を行ったことを示すNotifyCollectionChangedActionの定数。</param>
        /// <param name="newItems">置換後のオブジェクージョン。</param>
        /// <param name="oldItems">置換前のオブジェクージョン。</param>
        /// <param name="eventHandler">イベントハンドラを指定する。</param>
        /// <param name="sender">送信元を指定する。</param>
        /// <param name="innerLoopDetectEventArgs">InnerLoopDetectEventArgsプロパティに指定する値。</param>
        public LCollectionChangedEventArgs(NotifyCollectionChangedAction action, ICollection newItems, ICollection oldItems, Delegate eventHandler, object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
            : base(action, newItems, oldItems)
        {
            // The base constructor has accepted only Replace or Move with matching, non-zero item
            // counts before these assignments run.
            EventHandler = eventHandler;
            Sender = sender;
            InnerLoopDetectEventArgs = innerLoopDetectEventArgs;
        }

        /// <summary>
        /// 単一アイテムの移動を表すオブジェクトを作成する。
        /// </summary>
        /// <param name="changedItems">移動後のオブジェクージョン。</param>
        /// <param name="eventHandler">イベントハンドラを指定する。</param>
        /// <param name="sender">送信元を指定する。</param>
        /// <param name="innerLoopDetectEventArgs">InnerLoopDetectEventArgsプロパティに指定する値。</param>
        public LCollectionChangedEventArgs(ICollection changedItems, Delegate eventHandler, object sender, ILoopDetectEventArgs innerLoopDetectEventArgs)
            : base(changedItems)
        {
            // The base constructor has set Action to Move, with one collection object shared by
            // NewItems and OldItems.
            EventHandler = eventHandler;
            Sender = sender;
            InnerLoopDetectEventArgs = innerLoopDetectEventArgs;
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// イベントハンドラを取得する。
        /// </summary>
        public Delegate EventHandler { get; private set; }

        /// <summary>
        /// 送信元を取得する。
        /// </summary>
        public object Sender { get; private set; }

        /// <summary>
        /// 内部のインスタンスのループ判定パラメータを取得する。
        /// </summary>
        public ILoopDetectEventArgs InnerLoopDetectEventArgs { get; private set; }

        #endregion

        #region メソッド

        /// <summary>
        /// ループ判定を行う。
        /// </summary>
        /// <returns>
        /// ループしている場合はtrue。
        /// </returns>
        public bool IsLooping()
        {
            // The result comes straight from LoopDetect.IsLooping, which receives this instance
            // through the ILoopDetectEventArgs interface.
            return LoopDetect.IsLooping(this);
        }

        #endregion
    }
    #endregion

    #region その他

    /// <summary>
    /// PropertyChangingイベントのイベントデータを表す。
    /// </summary>
    public class PropertyChangingEventArgs : EventArgs
    {
        #region コンストラクタ

        /// <summary>
        /// 値を指定してインスタンスを作成する。
        /// </summary>
        /// <param name="newValue">
        /// 新しい値。
        /// </param>
        public PropertyChangingEventArgs(object newValue)
        {
            // Within SharedLibrary.Tool the bare name resolves to this class, not the
            // System.ComponentModel type imported above. It carries only the value, with no
            // property name, and a null value is stored as is.
            NewValue = newValue;
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// 新しい値を取得する。
        /// </summary>
        public object NewValue { get; private set; }
        #endregion
        
    }

    /// <summary>
    /// PropertyChangingCancelイベントのイベントデータを表す。
    /// </summary>
    public class PropertyChangingCancelEventArgs : CancelEventArgs
    {
        #region コンストラクタ

        /// <summary>
        /// 値を指定してインスタンスを作成する。
        /// </summary>
        /// <param name="newValue">
        /// 新しい値。
        /// </param>
        public PropertyChangingCancelEventArgs(object newValue)
        {
            // CancelEventArgs starts with Cancel false. A handler can set it to true after
            // inspecting NewValue.
            NewValue = newValue;
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// 新しい値を取得する。
        /// </summary>
        public object NewValue { get; private set; }
        #endregion

    }

    /// <summary>
    /// PropertyChangedイベントのイベントデータを表す。
    /// </summary>
    public class PropertyChangedEventArgs : EventArgs
    {
        #region コンストラクタ

        /// <summary>
        /// 値を指定してインスタンスを作成する。
        /// </summary>
        /// <param name="oldValue">
        /// 古い値。
        /// </param>
        public PropertyChangedEventArgs(object oldValue)
        {
            // Inside this namespace the bare name resolves to this class rather than the
            // System.ComponentModel type. It records the value that existed before the change.
            OldValue = oldValue;
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// 古い値を取得する。
        /// </summary>
        public object OldValue { get; private set; }
        #endregion

    }

    /// <summary>
    /// CollectionChangingイベントのイベントデータを表す。
    /// </summary>
    public class CollectionChangingEventArgs : EventArgs
    {
        #region コンストラクタ

        /// <summary>
        /// コレクションに対するReset操作のイベントを表すオブジェクトを作成する。
        /// </summary>
        public CollectionChangingEventArgs()
        {
            // A Reset carries no item lists, so NewItems and OldItems remain null.
            Action = NotifyCollectionChangedAction.Reset;
        }

        /// <summary>
        /// 引数ありのコレクション追加、削除、移動のイベントを表すオブジェクトを作成する。
        /// </summary>
        /// <param name="action">追加、削除、移動を行ったことを示すNotifyCollectionChangedActionの定数。</param>
        /// <param name="changedItems">追加、削除、移動されたオブジェクージョン。</param>
        public CollectionChangingEventArgs(NotifyCollectionChangedAction action, ICollection changedItems)
        {
            // Null is checked before the Count test below, so Count is never read from a null
            // reference. The exception carries no parameter name.
            if (changedItems == null)
            {
                throw new ArgumentNullException();
            }

            // Only Add and Remove pass, and only with at least one item. For example, Add with two
            // items is accepted, while Replace with any collection, or Add with an empty one,
            // throws ArgumentException.
            if ((action != NotifyCollectionChangedAction.Add && action != NotifyCollectionChangedAction.Remove)
                || (changedItems.Count == 0))
            {
                throw new ArgumentException();
            }

            Action = action;
            // Add fills NewItems and Remove fills OldItems, and the other list stays null, so
            // handlers must check the Action before reading either list.
            if (action == NotifyCollectionChangedAction.Add)
            {
                NewItems = changedItems;
            }
            else
            {
                OldItems = changedItems;
            }
        }

        /// <summary>
        /// 置換を表すオブジェクトを作成する。
        /// </summary>
        /// <param name="action">置換を行ったことを示すNotifyCollectionChangedActionの定数。</param>
        /// <param name="newItems">置換後のオブジェクージョン。</param>
        /// <param name="oldItems">置換前のオブジェクージョン。</param>
        public CollectionChangingEventArgs(NotifyCollectionChangedAction action, ICollection newItems, ICollection oldItems)
        {
            // Both collections must be present. Either one being null throws before any Count is
            // read.
            if ((newItems == null) || (oldItems == null))
            {
                throw new ArgumentNullException();
            }

            // Move is accepted here as well as Replace. Only the counts are compared: 3 new and 3
            // old items pass, 3 and 2 throw, and 0 and 0 throws because newItems must not be
            // empty.
            if (((action != NotifyCollectionChangedAction.Replace) && (action != NotifyCollectionChangedAction.Move))
                || (newItems.Count == 0) || (newItems.Count != oldItems.Count))
            {
                throw new ArgumentException();
            }

            Action = action;
            NewItems = newItems;
            OldItems = oldItems;
        }

        /// <summary>
        /// 単一アイテムの移動を表すオブジェクトを作成する。
        /// </summary>
        /// <param name="changedItems">移動後のオブジェクージョン。</param>
        public CollectionChangingEventArgs(ICollection changedItems)
        {
            // Unlike the other forms, this constructor takes no action argument. The action is
            // always Move.
            if (changedItems == null)
            {
                throw new ArgumentNullException();
            }

            if (changedItems.Count == 0)
            {
                throw new ArgumentException();
            }

            // The same collection object becomes both NewItems and OldItems, so either property
            // returns the moved items.
            Action = NotifyCollectionChangedAction.Move;
            NewItems = changedItems;
            OldItems = changedItems;
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// 追加、削除、置換、移動、またはオブジェクージョンのリセットのいずれが行われたかを示すNotifyCollectionChangedActionの定数を取得する。
        /// </summary>
        public NotifyCollectionChangedAction Action { get; private set; }

        /// <summary>
        /// 新しいアイテムを含むICollectionを取得する。
        /// </summary>
        public ICollection NewItems { get; private set; }

        /// <summary>
        /// 古いアイテムを含むICollectionを取得する。
        /// </summary>
        public ICollection OldItems { get; private set; }
        #endregion

    }

    /// <summary>
    /// CollectionChangingCancelイベントのイベントデータを表す。
    /// </summary>
    public class CollectionChangingCancelEventArgs : CancelEventArgs
    {
        #region コンストラクタ

        /// <summary>
        /// コレクションに対するReset操作のイベントを表すオブジェクトを作成する。
        /// </summary>
        public CollectionChangingCancelEventArgs()
        {
            // Cancel starts false from the CancelEventArgs base, and both item lists are left null
            // for a Reset.
            Action = NotifyCollectionChangedAction.Reset;
        }

        /// <summary>
        /// 引数ありのコレクション追加、削除、移動のイベントを表すオブジェクトを作成する。
        /// </summary>
        /// <param name="action">追加、削除、移動を行ったことを示すNotifyCollectionChangedActionの定数。</param>
        /// <param name="changedItems">追加、削除、移動されたオブジェクージョン。</param>
        public CollectionChangingCancelEventArgs(NotifyCollectionChangedAction action, ICollection changedItems)
        {
            // This null check must come before the Count check below, which would otherwise throw
            // NullReferenceException.
            if (changedItems == null)
            {
                throw new ArgumentNullException();
            }

            // Rejects every action other than Add and Remove, and any empty collection, with
            // ArgumentException before any property is assigned.
            if ((action != NotifyCollectionChangedAction.Add && action != NotifyCollectionChangedAction.Remove)
                || (changedItems.Count == 0))
            {
                throw new ArgumentException();
            }

            Action = action;
            // Which list is filled depends on the action: Add sets NewItems and Remove sets
            // OldItems, leaving the opposite one null.
            if (action == NotifyCollectionChangedAction.Add)
            {
                NewItems = changedItems;
            }
            else
            {
                OldItems = changedItems;
            }
        }

        /// <summary>
        /// 置換を表すオブジェクトを作成する。
        /// </summary>
        /// <param name="action">置換を行ったことを示すNotifyCollectionChangedActionの定数。</param>
        /// <param name="newItems">置換後のオブジェクージョン。</param>
        /// <param name="oldItems">置換前のオブジェクージョン。</param>
        public CollectionChangingCancelEventArgs(NotifyCollectionChangedAction action, ICollection newItems, ICollection oldItems)
        {
            // Either collection being null throws ArgumentNullException without naming which one.
            if ((newItems == null) || (oldItems == null))
            {
                throw new ArgumentNullException();
            }

            // Requires Replace or Move and at least one new item with the same Count as oldItems.
            // For example, 1 and 1 passes, 2 and 1 throws. Item contents are not compared.
            if (((action != NotifyCollectionChangedAction.Replace) && (action != NotifyCollectionChangedAction.Move))
                || (newItems.Count == 0) || (newItems.Count != oldItems.Count))
            {
                throw new ArgumentException();
            }

            Action = action;
            NewItems = newItems;
            OldItems = oldItems;
        }

        /// <summary>
        /// 単一アイテムの移動を表すオブジェクトを作成する。
        /// </summary>
        /// <param name="changedItems">移動後のオブジェクージョン。</param>
        public CollectionChangingCancelEventArgs(ICollection changedItems)
        {
            // A null collection is rejected before the emptiness test reads its Count.
            if (changedItems == null)
            {
                throw new ArgumentNullException();
            }

            if (changedItems.Count == 0)
            {
                throw new ArgumentException();
            }

            // Move is set without an action argument, and NewItems and OldItems refer to the same
            // collection instance.
            Action = NotifyCollectionChangedAction.Move;
            NewItems = changedItems;
            OldItems = changedItems;
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// 追加、削除、置換、移動、またはオブジェクージョンのリセットのいずれが行われたかを示すNotifyCollectionChangedActionの定数を取得する。
        /// </summary>
        public NotifyCollectionChangedAction Action { get; private set; }

        /// <summary>
        /// 新しいアイテムを含むICollectionを取得する。
        /// </summary>
        public ICollection NewItems { get; private set; }

        /// <summary>
        /// 古いアイテムを含むICollectionを取得する。
        /// </summary>
        public ICollection OldItems { get; private set; }
        #endregion

    }

    /// <summary>
    /// CollectionChangedイベントのイベントデータを表す。
    /// </summary>
    public class CollectionChangedEventArgs : EventArgs
    {
        #region コンストラクタ

        /// <summary>
        /// コレクションに対するReset操作のイベントを表すオブジェクトを作成する。
        /// </summary>
        public CollectionChangedEventArgs()
        {
            // Reset is the only action this constructor produces, and it has no item lists to
            // report.
            Action = NotifyCollectionChangedAction.Reset;
        }

        /// <summary>
        /// 引数ありのコレクション追加、削除、移動のイベントを表すオブジェクトを作成する。
        /// </summary>
        /// <param name="action">追加、削除、移動を行ったことを示すNotifyCollectionChangedActionの定数。</param>
        /// <param name="changedItems">追加、削除、移動されたオブジェクージョン。</param>
        public CollectionChangedEventArgs(NotifyCollectionChangedAction action, ICollection changedItems)
        {
            // The argument checks all run before Action is assigned, so a rejected call leaves no
            // partially built object.
            if (changedItems == null)
            {
                throw new ArgumentNullException();
            }

            // Accepts only Add or Remove with a non-empty collection. Remove with one item passes,
            // while Move or an empty Add throws ArgumentException.
            if ((action != NotifyCollectionChangedAction.Add && action != NotifyCollectionChangedAction.Remove)
                || (changedItems.Count == 0))
            {
                throw new ArgumentException();
            }

            Action = action;
            // With Add only NewItems is set, and with Remove only OldItems is set. The unused list
            // stays null.
            if (action == NotifyCollectionChangedAction.Add)
            {
                NewItems = changedItems;
            }
            else
            {
                OldItems = changedItems;
            }
        }

        /// <summary>
        /// 置換を表すオブジェクトを作成する。
        /// </summary>
        /// <param name="action">置換を行ったことを示すNotifyCollectionChangedActionの定数。</param>
        /// <param name="newItems">置換後のオブジェクージョン。</param>
        /// <param name="oldItems">置換前のオブジェクージョン。</param>
        public CollectionChangedEventArgs(NotifyCollectionChangedAction action, ICollection newItems, ICollection oldItems)
        {
            // Both collections must be non-null before their counts are compared.
            if ((newItems == null) || (oldItems == null))
            {
                throw new ArgumentNullException();
            }

            // Equal, non-zero counts are required for Replace or Move. For example, four new and
            // four old items pass, while four and five throw ArgumentException.
            if (((action != NotifyCollectionChangedAction.Replace) && (action != NotifyCollectionChangedAction.Move))
                || (newItems.Count == 0) || (newItems.Count != oldItems.Count))
            {
                throw new ArgumentException();
            }

            Action = action;
            NewItems = newItems;
            OldItems = oldItems;
        }

        /// <summary>
        /// 単一アイテムの移動を表すオブジェクトを作成する。
        /// </summary>
        /// <param name="changedItems">移動後のオブジェクージョン。</param>
        public CollectionChangedEventArgs(ICollection changedItems)
        {
            // Null is rejected first, then an empty collection, so only a non-empty collection
            // reaches the Move assignment.
            if (changedItems == null)
            {
                throw new ArgumentNullException();
            }

            if (changedItems.Count == 0)
            {
                throw new ArgumentException();
            }

            // One collection serves as both the new and old items of a Move, so the two properties
            // are the same reference.
            Action = NotifyCollectionChangedAction.Move;
            NewItems = changedItems;
            OldItems = changedItems;
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// 追加、削除、置換、移動、またはオブジェクージョンのリセットのいずれが行われたかを示すNotifyCollectionChangedActionの定数を取得する。
        /// </summary>
        public NotifyCollectionChangedAction Action { get; private set; }

        /// <summary>
        /// 新しいアイテムを含むICollectionを取得する。
        /// </summary>
        public ICollection NewItems { get; private set; }

        /// <summary>
        /// 古いアイテムを含むICollectionを取得する。
        /// </summary>
        public ICollection OldItems { get; private set; }
        #endregion

    }
    #endregion

}
