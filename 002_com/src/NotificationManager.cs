/*
 * Runs a tower-defense level's in-game messages: pooled notifications, a queue of modal talks
 * shown one at a time, side-stacked creep cards, hints attached to talks, and timed cutscenes.
 * Dialogs come from the map when the game state becomes Initializing, and they fire on play time,
 * wave and stage events, or tower and magic actions. Each dialog's cutscene is started first and
 * then each of its talks is queued through AddTalkWithSetting. A talk's dismiss event advances the
 * queue. Game-state and play-state changes dismiss hints and talks whose settings name that state,
 * and Clear resets everything between battles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.fenbenix.td.affecting;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.map;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;

/// <summary>
/// A scene singleton: Awake claims the static instance, and the Instance getter falls back to
/// finding a GameObject named "NotificationManager" when none has been set.
/// </summary>
public class NotificationManager : GameEntity
{
    /// <summary>
    /// Pool that every notification, talk and pooled hint comes from. It is matched by
    /// notificationType and grown on demand by the creator set up in PrecacheNotifications.
    /// </summary>
    private ReusableObjectPool<NotificationEntity> _notificationsPool;
    public ReusableObjectPool<NotificationEntity> notificationsPool => _notificationsPool;

    /// <summary>
    /// Owner of the last plain notification, used to tell ShowWithOwner that a new one repeats the
    /// same owner. For an Affect, the Affect's Destination is stored instead of the Affect.
    /// </summary>
    private IAffectable _lastOwner;
    /// <summary>
    /// Only the overload that appends text records its notifications here, so only those are
    /// deactivated by Clear.
    /// </summary>
    private List<NotificationEntity> _activeNotificationList;
    /// <summary>
    /// Non-creep talks waiting their turn. ShowNextTalkCoroutine dequeues one whenever no talk is
    /// active.
    /// </summary>
    private Queue<NotificationEntity> _talksQueue;
    /// <summary>
    /// The talk now on screen, or null. While it is set, ShowEntityDescription does nothing and a
    /// running cutscene is kept from ending.
    /// </summary>
    private NotificationEntity _activeTalk;
    /// <summary>
    /// Trigger values of the map's Timer dialogs, in map order, so a value may appear more than
    /// once.
    /// </summary>
    private List<float> _timerNotificationsQueue;
    /// <summary>
    /// Hints shown for talks, kept so that state changes and Clear can deactivate them.
    /// </summary>
    private List<NotificationEntity> _activeHints;

    private DialogSL[] _dialogs;
    public DialogSL[] dialogs => _dialogs;

    /// <summary>
    /// Play time at which the next Timer dialog fires. A negative value turns the check in Update
    /// off.
    /// </summary>
    private float _nextDialogTime = -1f;
    public float NextDialogTime => _nextDialogTime;
    /// <summary>
    /// Creep cards stacked on screen, in the order they were added with the newest last.
    /// AddTalkWithSetting and StartShowNextTalk shift their positions using this order.
    /// </summary>
    private List<CreepNotificationEntity> _activeCreepNotifications;
    /// <summary>
    /// HUD transforms by name, filled in Awake with only the names from Constants.HUD_ELEMENT_NAMES
    /// that exist in the scene.
    /// </summary>
    public Dictionary<string, Transform> hudElements;

    /// <summary>
    /// Seconds spent in the Play state since the battle started. Paused and other states do not add
    /// to it.
    /// </summary>
    private float _playTime;
    /// <summary>
    /// How many dialogs have fired so far for each action trigger type. GamePlayStateHasChanged
    /// reads it to cap repeats.
    /// </summary>
    private Dictionary<DialogTriggerTypes, int> _triggersFireCount;
    private DeckPanelController _deckController;
    public DeckPanelController DeckController => _deckController;
    public InfoCardController infoCardController;
    private CutsceneSL _currentCutsceneSL;
    public CutsceneSL CurrentCutsceneSL => _currentCutsceneSL;
    private GameObject _currentCutsceneObject;
    private float _currentCutsceneTimer;
    /// <summary>
    /// Objects that cutscenes have switched off, so that Exit can switch them back on.
    /// </summary>
    private List<GameObject> _destoyedObjectsByCutscene;

    public bool IsCutscene => null != _currentCutsceneSL;
    public bool IsDialog => null != _activeTalk;

    private static NotificationManager _instance;
    public static bool Exists => _instance != null;
    public static NotificationManager Instance
    {
        get
        {
            // The lookup only runs while no instance is cached. If no such GameObject exists, the
            // getter returns null and tries again on the next call.
            if (_instance == null)
            {
                GameObject go = GameObject.Find("NotificationManager");
                if (go != null)
                {
                    _instance = go.GetComponent<NotificationManager>();
                }
            }
            return _instance;
        }
    }

    public override void Awake()
    {
        // Set before anything else so that code reached during the rest of Awake already finds
        // this instance.
        _instance = this;
        base.Awake();
        _triggersFireCount = new Dictionary<DialogTriggerTypes, int>();
        _talksQueue = new Queue<NotificationEntity>();
        _activeHints = new List<NotificationEntity>();
        _activeNotificationList = new List<NotificationEntity>();
        _activeCreepNotifications = new List<CreepNotificationEntity>();
        _timerNotificationsQueue = new List<float>();
        _destoyedObjectsByCutscene = new List<GameObject>();
        hudElements = new Dictionary<string, Transform>();
        foreach (var hudElementName in Constants.HUD_ELEMENT_NAMES)
        {
            var go = GameObject.Find(hudElementName);
            if (null != go)
            {
                // Dictionary.Add would throw if the same name appeared twice in the name list.
                hudElements.Add(hudElementName, go.transform);
            }
        }

        GameObject deckPanelGo = GameObject.Find("DeckPanel");
        if (null != deckPanelGo)
        {
            _deckController = deckPanelGo.GetComponent<DeckPanelController>();
        }

        // These subscriptions dereference WavesManager.Instance and GameManager.Instance directly,
        // so both must be reachable when this Awake runs. OnDestroy removes the same five
        // handlers.
        WavesManager.Instance.onWaveChanged += WaveHasChanged;
        WavesManager.Instance.onWaveKilled += WaveHasKilled;
        WavesManager.Instance.onStageChanged += StageHasChanged;
        GameManager.Instance.onStateChanged += GameStateHasChanged;
        GameManager.Instance.onPlayStateChanged += GamePlayStateHasChanged;
        // The manager lives in the level scene, made after the login: it fills its pool as it wakes.
        PrecacheNotifications(20);
    }

    private void OnDestroy()
    {
        // Only clears the static reference if it still points to this object, so a newer instance
        // is not lost.
        if (_instance == this)
        {
            _instance = null;
        }

        // The Exists checks avoid reaching for managers that may already be gone during scene
        // teardown.
        if (WavesManager.Exists)
        {
            WavesManager.Instance.onWaveChanged -= WaveHasChanged;
            WavesManager.Instance.onWaveKilled -= WaveHasKilled;
            WavesManager.Instance.onStageChanged -= StageHasChanged;
        }

        if (GameManager.Exists)
        {
            GameManager.Instance.onStateChanged -= GameStateHasChanged;
            GameManager.Instance.onPlayStateChanged -= GamePlayStateHasChanged;
        }
    }

    /// <summary>
    /// Takes a matching pooled entity, or a new one created from setting.prefab, and shows it over
    /// the owner. Nothing happens for a null or invalid setting or a null owner. This overload does
    /// not add the notification to _activeNotificationList.
    /// </summary>
    public void NotifyWithSettingAndEntity(NotificationSL setting, GameEntity owner)
    {
        if (setting != null && null != owner && setting.IsValid)
        {
            NotificationEntity notification = _notificationsPool.GetFreeObject(n =>
            {
                return n.notificationType == setting.prefab;
            }, setting.prefab);
            notification.InitializeWithNotificationSL(setting);
            // The second argument is true when the same owner was used last time. After an Affect,
            // that owner is the Affect's destination entity.
            notification.ShowWithOwner(owner, _lastOwner == owner);
            if (owner is Affect)
            {
                _lastOwner = ((Affect)owner).Destination;
            }
            else
            {
                _lastOwner = owner;
            }
        }
    }

    /// <summary>
    /// Same as the overload above, except that appendText is handed to the entity before it is
    /// initialized and the notification is recorded for Clear.
    /// </summary>
    public void NotifyWithSettingAndEntity(NotificationSL setting, GameEntity owner, string appendText)
    {
        if (setting != null && null != owner && setting.IsValid)
        {
            NotificationEntity notification = _notificationsPool.GetFreeObject(n =>
            {
                return n.notificationType == setting.prefab;
            }, setting.prefab);
            notification.AppendText(appendText);
            notification.InitializeWithNotificationSL(setting);
            notification.ShowWithOwner(owner, _lastOwner == owner);
            if (owner is Affect)
            {
                _lastOwner = ((Affect)owner).Destination;
            }
            else
            {
                _lastOwner = owner;
            }
            _activeNotificationList.Add(notification);
        }
    }

    /// <summary>
    /// Queues a talk, or for a creep card shows it at once. On a level already won at least once, a
    /// TalkSL that belongs to a map dialog and is not a story talk is skipped. Talks built in code
    /// pass a null parent, so they are never skipped.
    /// </summary>
    public void AddTalkWithSetting(NotificationSL setting, DialogSL parentDialog)
    {
        if ((setting is TalkSL) && (parentDialog != null) && (LevelManager.Instance.CurrentLevel.Wins > 0) && !((TalkSL)setting).story)
            return;

        // The lambda checks that a free pooled entity has the same notificationType. When none is
        // free, setting.prefab is passed to the pool's creator to build a new one.
        NotificationEntity talk = _notificationsPool.GetFreeObject(n =>
        {
            return n.notificationType == setting.prefab;
        }, setting.prefab);

        if (null != talk)
        {
            talk.parentDialog = parentDialog;
            if (!(talk is CreepNotificationEntity))
            {
                // Creep cards never enter the talk queue. They are shown beside whatever talk is
                // active.
                _talksQueue.Enqueue(talk);
            }

            if (null == talk)
                return;
            talk.InitializeWithNotificationSL(setting);
            if (!(talk is CreepNotificationEntity))
            {
                // Tries to show the queue head now. If another talk is active and modal, the new
                // one waits until that talk's dismiss event.
                StartCoroutine(ShowNextTalkCoroutine());
            }
            else
            {
                // Existing cards move down one step so the newest card takes the top slot.
                foreach (var creepNotification in _activeCreepNotifications)
                {
                    creepNotification.ShiftDown();
                }

                _activeCreepNotifications.Add((CreepNotificationEntity)talk);
                talk.onNotificationDismiss += StartShowNextTalk;
                // A card that fails to show is dismissed right away, which runs StartShowNextTalk
                // and takes it out of the stack again.
                if (!talk.Show())
                {
                    talk.Dismiss();
                }
            }
        }
    }

    /// <summary>
    /// Shows _activeTalk. For a TalkNotificationEntity it first unblocks the talk's cards and
    /// creates its hints. When no talk is active it does nothing.
    /// </summary>
    public void ShowNextTalk()
    {
        if (null != _activeTalk)
        {
            if (_activeTalk is TalkNotificationEntity)
            {
                // A TalkNotificationEntity is expected to carry a TalkSL; any other setting type
                // would make this cast throw.
                TalkSL talk = (TalkSL)_activeTalk.setting;
                if (talk.unblock_cards != null && talk.unblock_cards.Count() > 0 && null != _deckController)
                {
                    foreach (var deck in _deckController.DeckList)
                    {
                        if (deck.DeckCards.Count > 0)
                        {
                            foreach (string cardName in talk.unblock_cards)
                            {
                                var card = deck.DeckCards.Where(cardButton => cardButton.cardItem != null).Where(cardButton => cardButton.cardItem.Key.ToString() == cardName).FirstOrDefault();

                                if (null != card)
                                {
                                    // Undoes the Blocked state set for the same cards when the
                                    // battle started, then refreshes which cards can be afforded
                                    // with the current gold value.
                                    card.SetState(StateEnum.Normal);
                                    deck.UpdateAvailableCards(GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue, true);
                                }
                            }
                        }
                    }
                }

                //если есть подсказки, показываем их
                if ((_activeTalk.setting as TalkSL).hints != null && (_activeTalk.setting as TalkSL).hints.Length > 0)
                {
                    NotificationEntity hintEnt = null;
                    foreach (HintSL hint in (_activeTalk.setting as TalkSL).hints)
                    {
                        if (!string.IsNullOrEmpty(hint.prefab) && hint.type == HintTypes.Map)
                        {   //это подсказка для позиции на карте
                            if (!string.IsNullOrEmpty(hint.snapObjects))
                            {   //подсказка привязана к некоторым объектам на карте
                                // snapObjects is a tag and snapObjectsName an entity setting name.
                                // One hint is created for every tagged object whose entitySL.name
                                // matches, for example three hints for three matching towers.
                                GameObject[] snapObjects = GameObject.FindGameObjectsWithTag(hint.snapObjects);
                                foreach (GameObject go in snapObjects)
                                {
                                    GameEntity snapEnt = go.GetComponent<GameEntity>();
                                    if (null != snapEnt && snapEnt.entitySL.name == hint.snapObjectsName)
                                    {
                                        hintEnt = (MapHintNotificationEntity)_notificationsPool.GetFreeObject(n =>
                                        {
                                            return n.notificationType == hint.prefab;
                                        }, hint.prefab);
                                        hintEnt.InitializeWithNotificationSL(hint);
                                        hintEnt.ShowWithOwner(snapEnt);
                                        _activeHints.Add(hintEnt);
                                        (_activeTalk as TalkNotificationEntity).dependentHints.Add(hintEnt);
                                    }
                                }

                                // Hints tied to objects have already been shown and recorded, so
                                // the shared show-and-record steps below are skipped for them.
                                continue;
                            }
                            else
                            {   //некреативная подсказка
                                hintEnt = (MapHintNotificationEntity)_notificationsPool.GetFreeObject(n =>
                                {
                                    return n.notificationType == hint.prefab;
                                }, hint.prefab);
                            }
                        }
                        else if (hint.type == HintTypes.GUI)
                        {   //это подсказка для GUI элемента
                            hintEnt = (GUIHintNotificationEntity)_notificationsPool.GetFreeObject(n =>
                            {
                                return n.notificationType == hint.prefab;
                            }, hint.prefab);
                        }
                        else if (hint.type == HintTypes.Camera)
                        {   //подсказка по траектории камеры
                            // Camera hints are not pooled: each gets a new GameObject holding the
                            // component.
                            var go = new GameObject("CameraHint");
                            hintEnt = (CameraHintNotificationEntity)go.AddComponent<CameraHintNotificationEntity>();
                            //показываем пользователю диалог, 
                            //после скрытия которого начинается анимация последовательного перемещения камеры
                            GameManager.Instance.SetPlayState(GamePlayStates.TalkNotification, EventArgs.Empty);
                            GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty);
                        }


                        hintEnt.InitializeWithNotificationSL(hint);
                        // A hint that cannot be shown is deactivated and not tracked. One that
                        // shows is kept both here and in the talk's dependentHints.
                        if (!hintEnt.Show())
                        {
                            hintEnt.Deactivate();
                        }
                        else
                        {
                            _activeHints.Add(hintEnt);
                            (_activeTalk as TalkNotificationEntity).dependentHints.Add(hintEnt);
                        }
                    }
                }
            }

            // The talk itself is shown after its hints have been set up.
            _activeTalk.Show();
        }
    }

    public override void Update()
    {
        base.Update();
        // Timer dialogs count only play time. Example: with Timer dialogs at 10 and 30, the first
        // fires once _playTime reaches 10. After 30 fires the list is empty and _nextDialogTime
        // becomes -1, so the check stops.
        if (GameManager.Instance.currentGameState == GameStates.Play)
        {
            _playTime += Time.deltaTime;
            if (_nextDialogTime >= 0)
            {
                if (_playTime >= _nextDialogTime)
                {
                    // Every entry with this time is removed at once, since DialogTimeDidHappen
                    // fires every dialog with that time in a single pass.
                    _timerNotificationsQueue.RemoveAll(t => t == _nextDialogTime);
                    DialogTimeDidHappen(_nextDialogTime);
                    // The next time is the smallest remaining entry, whatever the insertion order.
                    _nextDialogTime = _timerNotificationsQueue.Count > 0 ? _timerNotificationsQueue.Min() : -1;
                }
            }
        }

        //если играется анимация на экране, проверяем время окончания...
        if (_currentCutsceneSL != null)
        {
            // The cutscene timer advances in every game state, not only while playing.
            _currentCutsceneTimer += Time.deltaTime;
            // A cutscene lasts at least its duration and also waits until no talk is on screen.
            if (_currentCutsceneTimer >= _currentCutsceneSL.duration && _activeTalk == null)
            {
                if (_currentCutsceneSL.hideHUD)
                {   //возвращаем все назад
                    // Sets CutsceneHUD and returns to None, the counterpart of the CutsceneNoHUD
                    // step in AddCutsceneWithDialog.
                    GameManager.Instance.SetPlayState(GamePlayStates.CutsceneHUD, EventArgs.Empty);
                    GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty);
                }

                if (!string.IsNullOrEmpty(_currentCutsceneSL.cameraAnimation) && null != CameraManager.Instance)
                {   //останавливаем анимационную камеру и возвращаемся к обычному поведению
                    CameraManager.Instance.StopCutsceneAnimation();
                }

                //если это настоящий мувик, то не трогаем
                if (!_currentCutsceneSL.dontDestroy && null != _currentCutsceneObject)
                {   //уничтожаем мувик, чтобы освободить ресурсы
                    Destroy(_currentCutsceneObject);
                }

                _currentCutsceneSL = null;

                // AddCutsceneWithDialog resumes a paused game when a cutscene starts. Here the
                // game is resumed if it was paused while the cutscene ran.
                if (GameManager.Instance.currentGameState == GameStates.Pause)
                {
                    GameManager.Instance.SetState(GameStates.Resume);
                }
            }
        }
    }

    /// <summary>
    /// Builds a modal dialog with an OK button showing the entity's localized description, with
    /// pauseGameOnAppear set. It only runs when no talk is active, so it never queues behind
    /// another talk.
    /// </summary>
    public void ShowEntityDescription(GameEntitySL entityToDescribe)
    {
        if (entityToDescribe != null && null == _activeTalk)
        {
            var setting = new TalkSL();
            setting.prefab = "dialogNotificationWithOkButton";
            setting.text = Localization.instance.Get(entityToDescribe.descriptionLocKey);
            setting.locKey = entityToDescribe.descriptionLocKey;
            setting.characterIcon = "Dialog_icons_info";
            setting.pauseGameOnAppear = true;

            AddTalkWithSetting(setting, null);
        }
    }

    /// <summary>
    /// Shows the creep in the info card, if one is assigned, and pauses the game with
    /// TalkNotification arguments unless it is already paused.
    /// </summary>
    public void ShowEnemyDescription(GameEntitySL entityToDescribe)
    {
        if (entityToDescribe != null)
        {
            if (null != infoCardController)
            {
                infoCardController.ShowCreep(entityToDescribe.name, InfoCardController.InfoCardModes.InfoMode);
            }

            if (GameManager.Instance.currentGameState != GameStates.Pause)
            {
                GameManager.Instance.SetState(GameStates.Pause, new GamePlayStateEventArgs(GamePlayStates.TalkNotification));
            }
        }
    }

    /// <summary>
    /// Dismiss handler for talks and creep cards. Each call unsubscribes itself from the sender at
    /// the end, so each subscription fires at most once.
    /// </summary>
    private void StartShowNextTalk(object sender, EventArgs e)
    {
        if (!(sender is CreepNotificationEntity))
        {
            // Frees the active slot so that the coroutine can dequeue the next talk.
            _activeTalk = null;
            StartCoroutine(ShowNextTalkCoroutine());
        }
        else
        {
            var creepNotification = (CreepNotificationEntity)sender;

            if (_activeCreepNotifications.Count > 1)
            {
                // Moves the dismissed card and every card added before it up one step, undoing the
                // shift-downs that later cards caused. Example: with cards [A, B, C] and B
                // dismissed, B and A shift up and C stays.
                for (int i = _activeCreepNotifications.IndexOf(creepNotification); i > -1; i--)
                {
                    _activeCreepNotifications[i].ShiftUp();
                }
            }

            // Dismissing a creep card opens that creep's info card and pauses the game before the
            // card leaves the list.
            ShowCreepDescriptionTalk(creepNotification);
            _activeCreepNotifications.Remove(creepNotification);
        }

        ((NotificationEntity)sender).onNotificationDismiss -= StartShowNextTalk;
    }

    /// <summary>
    /// Unity runs a started coroutine up to its first yield straight away, so the dequeue and show
    /// happen within the calling frame.
    /// </summary>
    private IEnumerator ShowNextTalkCoroutine()
    {
        if (_activeTalk == null)
        {
            if (_talksQueue.Count > 0)
            {
                _activeTalk = _talksQueue.Dequeue();
                _activeTalk.onNotificationDismiss += StartShowNextTalk;
            }
            // If the queue was empty, _activeTalk is still null and ShowNextTalk does nothing.
            ShowNextTalk();
        }
        else if (_activeTalk.setting.notModal)
        {
            // A non-modal active talk does not hold the queue. It is treated as dismissed, which
            // clears the slot, starts another coroutine for the next talk and removes its handler.
            StartShowNextTalk(_activeTalk, EventArgs.Empty);
        }

        yield return null;
    }

    private void GameStateHasChanged(object state, EventArgs e)
    {
        if ((GameStates)state == GameStates.Initializing)
        {
            // A new battle (a load or a replay) starts clean, before its dialogs are read.
            Clear();
            // Dialogs are read from the map of the battle being initialized and replace those of
            // any earlier battle.
            _dialogs = MapManager.Instance.map.dialogs;
            // float.MaxValue stays as the next time if the map has dialogs but none of them use a
            // Timer. Play time never reaches that value, so no timer check fires.
            float nextDialogTime = float.MaxValue;
            if (_dialogs != null)
            {
                foreach (DialogSL dialog in _dialogs)
                {
                    if (dialog.trigger.type == DialogTriggerTypes.Timer)
                    {
                        if (dialog.trigger.value < nextDialogTime)
                        {
                            nextDialogTime = dialog.trigger.value;
                        }
                        _timerNotificationsQueue.Add(dialog.trigger.value);
                    }

                    if (dialog.talks != null)
                    {
                        foreach (TalkSL talk in dialog.talks)
                        {
                            // Uses the same won-level, non-story filter as AddTalkWithSetting, so
                            // only cards of talks that will actually play get blocked.
                            if ((LevelManager.Instance.CurrentLevel.Wins > 0) && !talk.story)
                                continue;

                            if (talk.unblock_cards != null && talk.unblock_cards.Count() > 0 && null != _deckController)
                            {
                                foreach (var deck in _deckController.DeckList)
                                {
                                    if (deck.DeckCards.Count > 0)
                                    {
                                        foreach (string cardName in talk.unblock_cards)
                                        {
                                            var card = deck.DeckCards.Where(cardButton => cardButton.cardItem != null).Where(cardButton => cardButton.cardItem.Key.ToString() == cardName).FirstOrDefault();

                                            if (null != card)
                                            {
                                                // These cards stay blocked until ShowNextTalk shows
                                                // the talk that lists them and sets them back to
                                                // Normal.
                                                card.SetState(StateEnum.Blocked);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // When the map has no dialogs this is not reached, and _nextDialogTime keeps the
                // -1 set by Clear.
                _nextDialogTime = nextDialogTime;
            }

            _playTime = 0f;
        }

        //очищаем все если начался новый бой, перешли в сцену или выбрали уровень
        if ((GameStates)state == GameStates.Exit || (GameStates)state == GameStates.SelectingLevel)
        {
            // Exit and SelectingLevel drop every queued and visible notification and reset the
            // timers and fire counts.
            Clear();
        }

        //очищаем преждевременно
        if ((GameStates)state == GameStates.SelectingLevel)
        {
            // The deck panel reference is dropped when the level is left. After that, card
            // blocking and unblocking are skipped while it stays null.
            _deckController = null;
        }

        //уничтожаем ненужные подсказки
        if (_activeHints != null && _activeHints.Count > 0)
        {
            // Deactivate may leave a hint active. Such a hint stays tracked. A removed hint moves
            // the next one into slot i, so i is stepped back to avoid skipping it.
            for (int i = 0; i < _activeHints.Count; i++)
            {
                if (_activeHints[i].setting.dismissOnGameState == (GameStates)state)
                {
                    _activeHints[i].Deactivate();
                    if (!_activeHints[i].isActive)
                    {
                        _activeHints.Remove(_activeHints[i]);
                        i--;
                    }
                }
            }
        }

        //уничтожаем активные и неактивные диалоги
        if (null != _activeTalk && _activeTalk.setting.dismissOnGameState == (GameStates)state && (GameStates)state != GameStates.None)
        {
            // The handler is removed before Dismiss, so a talk dismissed by a game-state change
            // does not start the next queued talk. Compare the play-state handler, which keeps the
            // handler.
            _activeTalk.onNotificationDismiss -= StartShowNextTalk;
            _activeTalk.Dismiss();
            _activeTalk = null;
        }

        //возвращаем уничтоженное назад и убиваем видюху, если пользователь прорвал сцену в смерть
        if ((GameStates)state == GameStates.Exit)
        {
            // On Exit any cutscene object still alive is destroyed, even one marked dontDestroy.
            if (null != _currentCutsceneObject)
            {
                Destroy(_currentCutsceneObject);
            }

            if (_destoyedObjectsByCutscene != null && _destoyedObjectsByCutscene.Count > 0)
            {
                foreach (var go in _destoyedObjectsByCutscene)
                {
                    // Objects a cutscene switched off are switched back on when the battle is
                    // exited.
                    go.SetActiveRecursively(true);
                }
            }
        }
    }

    /// <summary>
    /// Deactivates every hint, queued and active talk, creep card and recorded notification. The
    /// handlers on queued talks and creep cards are removed first, so none of these calls chains
    /// into showing another talk. Lists, fire counts and play time are reset, and the timer check
    /// is turned off.
    /// </summary>
    private void Clear()
    {
        for (int i = 0; i < _activeHints.Count; i++)
        {
            _activeHints[i].Deactivate();
        }

        foreach (NotificationEntity talk in _talksQueue)
        {
            talk.onNotificationDismiss -= StartShowNextTalk;
            talk.Deactivate();
        }
        if (null != _activeTalk)
        {
            _activeTalk.Deactivate();
            _activeTalk = null;
        }
        foreach (NotificationEntity creepNotification in _activeCreepNotifications)
        {
            creepNotification.onNotificationDismiss -= StartShowNextTalk;
            creepNotification.Deactivate();
        }
        foreach (NotificationEntity notification in _activeNotificationList)
        {
            notification.Deactivate();
        }
        _activeHints.Clear();
        _talksQueue.Clear();
        _activeNotificationList.Clear();
        _timerNotificationsQueue.Clear();
        _activeCreepNotifications.Clear();
        _triggersFireCount.Clear();
        _playTime = 0f;
        _nextDialogTime = -1;
    }

    /// <summary>
    /// Dismisses hints and the active talk tied to the new play state, then fires dialogs whose
    /// trigger matches a tower or magic action.
    /// </summary>
    private void GamePlayStateHasChanged(object state, EventArgs e)
    {
        //уничтожаем ненужные подсказки
        if (_activeHints != null && _activeHints.Count > 0)
        {
            for (int i = 0; i < _activeHints.Count; i++)
            {
                // Same removal rule as in GameStateHasChanged: a hint is removed only if
                // Deactivate actually left it inactive, and i is stepped back after a removal.
                if (_activeHints[i].setting.dismissOnPlayState == (GamePlayStates)state)
                {
                    _activeHints[i].Deactivate();
                    if (!_activeHints[i].isActive)
                    {
                        _activeHints.Remove(_activeHints[i]);
                        i--;
                    }
                }
            }
        }

        // Here the dismiss handler stays attached, so the next queued talk follows.
        if (null != _activeTalk && _activeTalk.setting.dismissOnPlayState == (GamePlayStates)state && (GamePlayStates)state != GamePlayStates.None)
        {
            _activeTalk.Dismiss();
        }

        //проверяем, не наступили ли новые "триггерные" диалоги
        if ((GamePlayStates)state == GamePlayStates.BuiltTower || (GamePlayStates)state == GamePlayStates.AlterTower ||
            (GamePlayStates)state == GamePlayStates.SellTower || (GamePlayStates)state == GamePlayStates.ApplyMagic ||
            (GamePlayStates)state == GamePlayStates.ApplyEnchant || (GamePlayStates)state == GamePlayStates.UpgradeTower)
        {
            // MAX is only a placeholder, because each of the six states allowed by the check above
            // maps to a trigger type.
            DialogTriggerTypes triggerType = DialogTriggerTypes.MAX;
            if ((GamePlayStates)state == GamePlayStates.SellTower)
            {
                triggerType = DialogTriggerTypes.Tower_sell;
            }
            else if ((GamePlayStates)state == GamePlayStates.ApplyMagic)
            {
                triggerType = DialogTriggerTypes.Apply_magic;
            }
            else if ((GamePlayStates)state == GamePlayStates.ApplyEnchant)
            {
                triggerType = DialogTriggerTypes.Apply_enchant;
            }
            else if ((GamePlayStates)state == GamePlayStates.UpgradeTower)
            {
                triggerType = DialogTriggerTypes.Tower_upgrade;
            }
            else if ((GamePlayStates)state == GamePlayStates.AlterTower)
            {
                triggerType = DialogTriggerTypes.Tower_alter;
            }
            else if ((GamePlayStates)state == GamePlayStates.BuiltTower)
            {
                triggerType = DialogTriggerTypes.Tower_built;
            }

            if (_dialogs != null && _dialogs.Length > 0)
            {
                IEnumerable<DialogSL> towerTriggerDialogs = null;
                if (triggerType == DialogTriggerTypes.Tower_alter)
                {
                    // For Tower_alter and Tower_built the event arguments must be
                    // EntitySelectedEventArgs, or these casts throw. Alter matches the selected
                    // tower's towerType name, and built matches selectedType.
                    towerTriggerDialogs = _dialogs.Where(dialog => dialog.trigger.type == triggerType).
                        Where(dialog => dialog.trigger.valueString == ((BaseTowerEntity)((EntitySelectedEventArgs)e).selectedEntity).towerType.ToString());
                }
                else if (triggerType == DialogTriggerTypes.Tower_built)
                {
                    towerTriggerDialogs = _dialogs.Where(dialog => dialog.trigger.type == triggerType).
                        Where(dialog => dialog.trigger.valueString == ((EntitySelectedEventArgs)e).selectedType.ToString());
                }
                else
                {
                    towerTriggerDialogs = _dialogs.Where(dialog => dialog.trigger.type == triggerType);
                }

                if (towerTriggerDialogs != null)
                {
                    foreach (DialogSL dialog in towerTriggerDialogs)
                    {
                        // trigger.value caps the shared count for this trigger type. Example with
                        // value 2: the count goes absent, then 1, 2 and 3, and the fourth pass
                        // stops. break also skips every later dialog of the same type in this
                        // pass.
                        if (_triggersFireCount.ContainsKey(triggerType) && dialog.trigger != null && dialog.trigger.value < _triggersFireCount[triggerType])
                            break;

                        // The cutscene starts before the talks, which also resumes a paused game.
                        AddCutsceneWithDialog(dialog);
                        foreach (TalkSL talk in dialog.talks)
                        {
                            AddTalkWithSetting(talk, dialog);
                        }
                        if (!_triggersFireCount.ContainsKey(triggerType))
                        {
                            _triggersFireCount.Add(triggerType, 1);
                        }
                        else
                        {
                            // The count rises once per fired dialog, so two matching dialogs in
                            // one pass add 2.
                            _triggersFireCount[triggerType]++;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fires every Timer dialog whose value equals dialogTime. The value compared comes from the
    /// same trigger.value stored in _timerNotificationsQueue, so exact float equality matches.
    /// </summary>
    private void DialogTimeDidHappen(float dialogTime)
    {
        if (_dialogs != null && _dialogs.Length > 0)
        {
            IEnumerable<DialogSL> timerDialogs = _dialogs.Where(dialog => dialog.trigger.type == DialogTriggerTypes.Timer);
            foreach (DialogSL dialog in timerDialogs)
            {
                if (dialog.trigger.value == dialogTime)
                {
                    AddCutsceneWithDialog(dialog);

                    foreach (TalkSL talk in dialog.talks)
                    {
                        AddTalkWithSetting(talk, dialog);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opens the info card at the card's circle transform. If the game is not paused, it resets the
    /// play state to None and then pauses with TalkNotification arguments.
    /// </summary>
    private void ShowCreepDescriptionTalk(CreepNotificationEntity creepNotification)
    {
        if (null != infoCardController)
        {
            infoCardController.ShowCreep(creepNotification.setting.entityType, InfoCardController.InfoCardModes.InfoMode, creepNotification.CircleTransform);
        }

        if (GameManager.Instance.currentGameState != GameStates.Pause)
        {
            GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty);
            GameManager.Instance.SetState(GameStates.Pause, new GamePlayStateEventArgs(GamePlayStates.TalkNotification));
        }
    }

    /// <summary>
    /// Wave_spawned triggers store a 1-based wave number: trigger value 1 matches waveIndex 0. A
    /// null wave becomes -1, which matches no trigger value of zero or more.
    /// </summary>
    private void WaveHasChanged(object state, WaveChangedEventArgs e)
    {
        if (_dialogs != null && _dialogs.Length > 0)
        {
            IEnumerable<DialogSL> waveDialogs = _dialogs.Where(dialog => dialog.trigger.type == DialogTriggerTypes.Wave_spawned);
            foreach (DialogSL dialog in waveDialogs)
            {
                if ((int)dialog.trigger.value == (e.CurrentWave != null ? e.CurrentWave.waveIndex + 1 : -1))
                {
                    AddCutsceneWithDialog(dialog);

                    foreach (TalkSL talk in dialog.talks)
                    {
                        AddTalkWithSetting(talk, dialog);
                    }
                }
            }
        }

        //auto messages
        int waveNum = e.CurrentWave != null ? e.CurrentWave.waveIndex + 1 : -1;
        // Branch order matters: on a one-wave normal level, wave 1 is also the final wave, and
        // only the first-wave message is shown.
        if (waveNum == 1 && !LevelManager.Instance.CurrentLevel.LevelSL.IsBossLevel)
        {
            var setting = new TalkSL();
            setting.prefab = "textNotification";
            setting.text = Localization.instance.Get("#NOTIFY_FIRST_WAVE");
            setting.locKey = "#NOTIFY_FIRST_WAVE";
            setting.showTimer = 3f;
            setting.notModal = true;

            AddTalkWithSetting(setting, null);
        }
        else if (waveNum == e.WaveStates.Count() && !LevelManager.Instance.CurrentLevel.LevelSL.IsBossLevel)
        {
            var setting = new TalkSL();
            setting.prefab = "textNotification";
            setting.text = Localization.instance.Get("#NOTIFY_FINAL_WAVE");
            setting.locKey = "#NOTIFY_FINAL_WAVE";
            setting.notModal = true;
            setting.showTimer = 3f;

            AddTalkWithSetting(setting, null);
        }
        else if (waveNum == 1 && LevelManager.Instance.CurrentLevel.LevelSL.IsBossLevel)
        {
            var setting = new TalkSL();
            setting.prefab = "textNotification";
            setting.text = Localization.instance.Get("#NOTIFY_BOSS_INCOMING");
            setting.locKey = "#NOTIFY_BOSS_INCOMING";
            setting.showTimer = 3f;

            AddTalkWithSetting(setting, null);
        }
    }

    /// <summary>
    /// Same 1-based matching as WaveHasChanged, for Wave_killed triggers, without automatic
    /// messages.
    /// </summary>
    private void WaveHasKilled(object state, WaveChangedEventArgs e)
    {
        if (_dialogs != null && _dialogs.Length > 0)
        {
            IEnumerable<DialogSL> waveDialogs = _dialogs.Where(dialog => dialog.trigger.type == DialogTriggerTypes.Wave_killed);
            foreach (DialogSL dialog in waveDialogs)
            {
                if ((int)dialog.trigger.value == (e.CurrentWave != null ? e.CurrentWave.waveIndex + 1 : -1))
                {
                    AddCutsceneWithDialog(dialog);

                    foreach (TalkSL talk in dialog.talks)
                    {
                        AddTalkWithSetting(talk, dialog);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stage_spawned triggers match the 1-based stage number, so stageIndex 0 matches trigger value
    /// 1.
    /// </summary>
    private void StageHasChanged(object state, StageChangedEventArgs e)
    {
        if (_dialogs != null && _dialogs.Length > 0)
        {
            IEnumerable<DialogSL> waveDialogs = _dialogs.Where(dialog => dialog.trigger.type == DialogTriggerTypes.Stage_spawned);
            foreach (DialogSL dialog in waveDialogs)
            {
                if ((int)dialog.trigger.value == (e.CurrentStage != null ? e.CurrentStage.stageIndex + 1 : -1))
                {
                    AddCutsceneWithDialog(dialog);

                    foreach (TalkSL talk in dialog.talks)
                    {
                        AddTalkWithSetting(talk, dialog);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills the pool with inactive standard notifications. Because the loop runs while i &lt;=
    /// cacheSize, cacheSize 20 creates 21 instances, numbered 0 to 20.
    /// </summary>
    private void PrecacheNotifications(int cacheSize)
    {
        LinkedList<NotificationEntity> notificationsList = new LinkedList<NotificationEntity>();
        for (int i = 0; i <= cacheSize; i++)
        {
            notificationsList.AddLast(CreateNotification("standardNotification", i));
        }

        // The creator runs when no free pooled object matches. It receives the prefab name string
        // and names the new entity after the pool's size at that moment. It reads
        // _notificationsPool when called, so it must not run before the field is assigned.
        _notificationsPool = new ReusableObjectPool<NotificationEntity>(new DefaultCreator<NotificationEntity>(arg =>
        {
            // A null or non-string argument makes the creator return null instead of an entity.
            if (arg != null && arg is string)
            {
                return CreateNotification((string)arg, _notificationsPool.Size);
            }
            return null;
        }), notificationsList);
    }

    /// <summary>
    /// Instantiates the named notification prefab at the origin and names it
    /// "&lt;type&gt;_Notification_&lt;i&gt;". It stores the type so pool predicates can match it,
    /// and deactivates it so it starts out free.
    /// </summary>
    private NotificationEntity CreateNotification(string notType, int i)
    {
        GameObject notificationGo = (GameObject)Instantiate(Library.instance.GetNotificationByName(notType), new Vector3(0f, 0f, 0f), Quaternion.identity);
        if (null != notificationGo)
        {
            notificationGo.name = notType + "_Notification_" + i;

            NotificationEntity notification = notificationGo.GetComponent<NotificationEntity>();
            notification.notificationType = notType;
            notification.Deactivate();
            return notification;
        }

        return null;
    }

    /// <summary>
    /// Starts the cutscene of a dialog, if it has one. Only one cutscene runs at a time: an earlier
    /// cutscene object is destroyed and the new setting replaces the old one.
    /// </summary>
    private void AddCutsceneWithDialog(DialogSL parentDialog)
    {
        if (parentDialog == null)
            return;

        if (parentDialog.cutscene == null)
            return;

        if (null != _currentCutsceneObject)
        {
            Destroy(_currentCutsceneObject);
        }

        // A cutscene plays in the running game, so a paused game is resumed first.
        if (GameManager.Instance.currentGameState == GameStates.Pause)
        {
            GameManager.Instance.SetState(GameStates.Resume);
        }

        // The timer and setting are reset even when the dialog has no prefab. In that case Update
        // ends this cutscene by its duration alone.
        _currentCutsceneTimer = 0f;
        _currentCutsceneSL = parentDialog.cutscene;
        if (!string.IsNullOrEmpty(_currentCutsceneSL.prefab))
        {   //если задан индикатор, то загружаем его и вставляем в нужное место
            _currentCutsceneObject = (GameObject)Instantiate(Library.instance.GetMapObjectByName(_currentCutsceneSL.prefab), new Vector3(0f, 0f, 0f), Quaternion.identity);
            if (null != _currentCutsceneObject)
            {
                // A tile name takes priority over an explicit position. If the tile is not found
                // on the map, the object stays at the origin.
                if (_currentCutsceneSL.location != null)
                {
                    if (!string.IsNullOrEmpty(_currentCutsceneSL.location.tile))
                    {
                        TileSL cell = MapManager.Instance.map.GetTileSLForTile(_currentCutsceneSL.location.tile);
                        if (cell != null)
                            _currentCutsceneObject.transform.position = cell.pos.GetPosition();
                    }
                    else
                    {
                        _currentCutsceneObject.transform.position = _currentCutsceneSL.location.position.GetPosition();
                    }
                }

                if (_currentCutsceneSL.rotation != null)
                {
                    // The rotation setting is read through GetPosition as a vector of Euler angles
                    // in degrees.
                    _currentCutsceneObject.transform.rotation = Quaternion.Euler(_currentCutsceneSL.rotation.GetPosition());
                }

                // Audio is ended only when a cutscene object was actually created.
                AudioManager.Instance.EndAudio(true, false, false, false);
            }
        }

        if (_currentCutsceneSL.hideHUD)
        {
            // Sets CutsceneNoHUD and returns to None. Update sets CutsceneHUD in the same way when
            // the cutscene ends.
            GameManager.Instance.SetPlayState(GamePlayStates.CutsceneNoHUD, EventArgs.Empty);
            GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty);
        }

        if (!string.IsNullOrEmpty(_currentCutsceneSL.cameraAnimation) && null != CameraManager.Instance)
        {   //здесь получаем анимационную камеру и поехали
            CameraManager.Instance.PlayCutsceneAnimation(_currentCutsceneSL.cameraAnimation);
        }

        if (!string.IsNullOrEmpty(_currentCutsceneSL.destroyObject))
        {   //временно уничтожаем объект в сцене
            // The object is found by name and switched off rather than destroyed, and recorded so
            // that Exit can switch it back on.
            var goToDest = GameObject.Find(_currentCutsceneSL.destroyObject);
            if (null != goToDest)
            {
                _destoyedObjectsByCutscene.Add(goToDest);
                goToDest.SetActiveRecursively(false);
            }
        }
    }
}
