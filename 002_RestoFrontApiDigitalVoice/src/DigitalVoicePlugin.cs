/*
 * Plays configured sounds on audio output devices when orders, kitchen orders and delivery orders
 * change in the front system, and warns about late deliveries. The constructor loads
 * pluginConfig.json and starts watching it. If the config enables alerts, it then subscribes to
 * three platform notifications, whose handlers only push ids into blocking queues. Four
 * long-running loops drain those queues: each sleeps a configured delay, rereads the entity,
 * compares it with a per-order snapshot and plays the sound mapped to the new status. A
 * five-minute timer scans delivery snapshots for late orders, and Dispose unsubscribes everything
 * and completes the queues so the loops end.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Attributes;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DigitalVoice.Enums;
using Resto.Front.Api.DigitalVoice.Models.Configs;
using Resto.Front.Api.DigitalVoice.Models.Snapshots;
using Resto.Front.Api.DigitalVoice.Properties;
using Resto.Front.Api.UI;
using System.Diagnostics;
using System.Threading;
using NAudio.CoreAudioApi;
using Timer = System.Threading.Timer;
using Resto.Front.Api.Data.Brd;

namespace Resto.Front.Api.DigitalVoice
{
    [PluginLicenseModuleId(21088018)]
    public class DigitalVoicePlugin : IFrontPlugin
    {
        /// <summary>
        /// Everything to undo at Dispose. Because it is a stack, items are released in reverse
        /// order of creation, so the notification subscriptions go before the menu button and the
        /// config watcher.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();

        /// <summary>
        /// Runs CheckDelayCallback. It is assigned only when the config enables alerts, so it may
        /// stay null, which Dispose allows for.
        /// </summary>
        private readonly Timer timer;

        /// <summary>
        /// Shared with PluginConfigManager, which sets it at Init and replaces it on every reload.
        /// The handlers read its Versions at each event, so a reload changes which sections are
        /// enabled without a restart.
        /// </summary>
        public static Models.Configs.PluginConfig _currentConfig = null;

        /// <summary>
        /// Static, so one player instance serves every sound; it is created in the constructor and
        /// disposed in Dispose.
        /// </summary>
        public static CachedAudioPlayer _player;

        /// <summary>
        /// Last known delivery status and cooking times per delivery order id. The delivery loop
        /// writes it and the timer callback reads it on another thread, so writes and the timer's
        /// scan take a lock on it.
        /// </summary>
        readonly Dictionary<Guid, DeliverySnapshot> _orderDeliverySnapshots = new Dictionary<Guid, DeliverySnapshot>();
        /// <summary>
        /// Last balancer status per kitchen order id. Only the balancer loop touches it, so it has
        /// no lock.
        /// </summary>
        readonly Dictionary<Guid, BalanserSnapshot> _orderBalanserSnapshots = new Dictionary<Guid, BalanserSnapshot>();
        /// <summary>
        /// Last processing status per kitchen order id, read and written only by the kitchen loop.
        /// </summary>
        readonly Dictionary<Guid, KitchenOrderSnapshot> _orderKitchenSnapshots = new Dictionary<Guid, KitchenOrderSnapshot>();

        /// <summary>
        /// Deleted base order ids. An entry is false once the order loop sees the deletion and true
        /// once the kitchen loop has played the removal sound. Both loops lock it, and a true entry
        /// is never set back to false, so the deletion branch plays the removal sound at most once
        /// per base order.
        /// </summary>
        readonly Dictionary<Guid, bool> _deletedOrders = new Dictionary<Guid, bool>();


        /// <summary>
        /// Base order ids from OrderChangedNotification, drained by HandleOrderChanges.
        /// </summary>
        readonly BlockingCollection<Guid> _orderChanges = new BlockingCollection<Guid>();
        /// <summary>
        /// Kitchen order events for the kitchen loop. The same event also goes to
        /// _balancerOrderChanges when the balancer section is enabled.
        /// </summary>
        readonly BlockingCollection<EntityAction> _kitchenOrderChanges = new BlockingCollection<EntityAction>();
        readonly BlockingCollection<EntityAction> _balancerOrderChanges = new BlockingCollection<EntityAction>();
        /// <summary>
        /// Delivery order events of every type, drained by HandleDeliveryOrderChanges.
        /// </summary>
        readonly BlockingCollection<EntityAction> _deliveryOrderChanges = new BlockingCollection<EntityAction>();

        /// <summary>
        /// Section configs that the notification handlers copy from the current config just before
        /// each enqueue, and that the consumer loops read later. A loop uses whatever was copied
        /// last, not the value at the time its event was queued; these defaults apply only until
        /// the first event.
        /// </summary>
        KitchenOrderConfig _kitchenOrderConfig = new KitchenOrderConfig();
        DeliveryOrderConfig _deliveryOrderConfig = new DeliveryOrderConfig();

        /// <summary>
        /// Owns pluginConfig.json: it loads the file or writes a default one, and after Init
        /// reloads it whenever the file changes, storing the result in
        /// DigitalVoicePlugin._currentConfig and raising ConfigChanged.
        /// </summary>
        public static class PluginConfigManager
        {
            /// <summary>
            /// The folder of the host's entry assembly, falling back to this assembly when there is
            /// none. The config file therefore sits beside the host executable, not necessarily
            /// beside the plugin.
            /// </summary>
            private static readonly string baseDirectory =
        Path.GetDirectoryName(
            (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location);
            private static readonly string ConfigPath =
                Path.Combine(baseDirectory, "pluginConfig.json");

            /// <summary>
            /// Both are created by SetupWatcher and released by Stop.
            /// </summary>
            private static FileSystemWatcher _watcher;
            private static System.Timers.Timer _reloadTimer;

            /// <summary>
            /// Reads the same static field the plugin uses, so it is null until Init has stored a
            /// config.
            /// </summary>
            public static Models.Configs.PluginConfig Current => DigitalVoicePlugin._currentConfig;

            /// <summary>
            /// Raised after each reload with a null sender and the new config, on the reload
            /// timer's thread.
            /// </summary>
            public static event EventHandler<Models.Configs.PluginConfig> ConfigChanged;

            public static void Init()
            {
                // When the file exists but cannot be read or parsed, Load falls back to
                // _currentConfig, which is null until something has been stored in it. The
                // constructor then sees null and stops early.
                DigitalVoicePlugin._currentConfig = LoadOrCreateDefault();
                SetupWatcher();
            }

            public static Models.Configs.PluginConfig LoadOrCreateDefault()
            {
              
                // A missing file is replaced by a default one written to disk. An exception from
                // that write is not caught here and reaches the caller.
                if (!File.Exists(ConfigPath))
                {
                    var config = new Models.Configs.PluginConfig();
                    Save(config);
                    return config;
                }
                return Load();
            }

            private static Models.Configs.PluginConfig Load()
            {
                try
                {
                    // FileShare.ReadWrite lets the read succeed while another process still has
                    // the file open for writing.
                    using (var fs = new FileStream(ConfigPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var sr = new StreamReader(fs))
                    {
                        var r = sr.ReadToEnd();
                        PluginContext.Log.Info(r);
                        // An empty or null file gives no config, and is treated like a failure.
                        return Newtonsoft.Json.JsonConvert.DeserializeObject<Models.Configs.PluginConfig>(r) ?? DigitalVoicePlugin._currentConfig;
                    }
                }
                catch (Exception e)
                {
                    // Any read or parse error keeps the previous config instead of clearing it.
                    PluginContext.Log.Info("Failed to load config: " + e.Message);
                    return DigitalVoicePlugin._currentConfig;
                }
            }

            public static void Save(Models.Configs.PluginConfig config)
            {
                // Writes indented JSON over the whole file.
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(ConfigPath, json);
            }

            private static void SetupWatcher()
            {
                // Watches only the config file's name in its folder. Only Changed events are
                // handled, so deleting or renaming the file causes no reload.
                _watcher = new FileSystemWatcher
                {
                    Path = Path.GetDirectoryName(ConfigPath),
                    Filter = Path.GetFileName(ConfigPath),
                    NotifyFilter = NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastWrite
                };

                // Debounce: each Changed event restarts a 300 ms one-shot timer, so a burst of
                // events yields a single reload. Example: events at 0, 100 and 200 ms give one
                // reload at about 500 ms.
                _reloadTimer = new System.Timers.Timer(300) { AutoReset = false };
                _reloadTimer.Elapsed += (s, e) => ReloadConfig();

                _watcher.Changed += (s, e) =>
                {
                    // Stopping before starting restarts the countdown instead of letting an
                    // earlier one finish.
                    _reloadTimer.Stop();
                    _reloadTimer.Start();
                };

                // Events flow only from here on, so the watcher and timer are fully set up before
                // any can arrive.
                _watcher.EnableRaisingEvents = true;
            }

            /// <summary>
            /// Stops the watcher and the reload timer that Init set up.
            /// </summary>
            public static void Stop()
            {
                _watcher?.Dispose();
                _reloadTimer?.Dispose();
            }

            /// <summary>
            /// Runs on a thread-pool thread from the timer. A failed load leaves the old config in
            /// place and still raises ConfigChanged with it.
            /// </summary>
            private static void ReloadConfig()
            {
                PluginContext.Log.Info("Reloading pluginConfig.json...");
               var newConfig = Load();
                // The plugin's handlers read _currentConfig at each event, so they see the new
                // config from the next event on.
                DigitalVoicePlugin._currentConfig = newConfig;
                PluginContext.Log.Info("Reload complete.");

                ConfigChanged?.Invoke(null, newConfig);
            }
        }

        /// <summary>
        /// Order matters here. The config must be loaded before the null and IsEnabled checks, and
        /// the player must exist before any loop can play a sound. If the config is null or alerts
        /// are off, only the menu button and the config watcher are active.
        /// </summary>
        public DigitalVoicePlugin()
        {
            PluginContext.Log.Info("DigitalVoice started...");
            // Only ensures that a default file exists. Its result is discarded, and Init below
            // loads the file again and stores it.
            PluginConfigManager.LoadOrCreateDefault();
            PluginConfigManager.Init();
            _player = new CachedAudioPlayer();
            // Kept in a local so the same delegate can be unsubscribed at Dispose.
            EventHandler<Models.Configs.PluginConfig> configChanged = (_, __) =>
            {
                PluginContext.Log.Info("Конфиг обновлён");
            };
            PluginConfigManager.ConfigChanged += configChanged;
            // Released at Dispose with the watcher that raises it.
            subscriptions.Push(System.Reactive.Disposables.Disposable.Create(() =>
            {
                PluginConfigManager.ConfigChanged -= configChanged;
                PluginConfigManager.Stop();
            }));
            // The returned handle removes the menu button when it is disposed at Dispose.
            subscriptions.Push(PluginContext.Operations.AddButtonToPluginsMenu("Устройства вывода", this.DeviceButtonClick));

            if (_currentConfig == null)
            {
                PluginContext.Log.Error("Испорчен файл настройки файла");
                return;
            }
            // IsEnabled is read only here, so turning it on or off by a reload takes effect only
            // when the plugin is constructed again.
            if (_currentConfig.IsEnabled)
            {

                PluginContext.Log.Info("Оповещение включено");

                // The first run is immediate, then it repeats every five minutes.
                timer = new Timer(CheckDelayCallback, null, TimeSpan.Zero, TimeSpan.FromMinutes(5));
                // The handlers only log and enqueue. The waiting, lookups and playback happen on
                // the loops started below.
                subscriptions.Push(PluginContext.Notifications.OrderChanged.Subscribe(OrderChangedNotification));
                subscriptions.Push(PluginContext.Notifications.KitchenOrderChanged.Subscribe(KitchenOrderChangedNotification));
                subscriptions.Push(PluginContext.Notifications.DeliveryOrderChanged.Subscribe(DeliveryOrderChangedNotification));

                // Each call starts its own long-running task and returns at once.
                HandleOrderChanges();

                HandleKitchenOrderChanges();

                HandleBalanserOrderChanges();
                HandleDeliveryOrderChanges();

            }
        }

        /// <summary>
        /// Plays a delivery sound for each status change of a delivery order. DetectChanges decides
        /// the status: NoChanges ends the turn, and every other status selects one section of
        /// _deliveryOrderConfig.
        /// </summary>
        private void HandleDeliveryOrderChanges()
        {
            Task.Factory.StartNew(() =>
            {
                // GetConsumingEnumerable blocks while the queue is empty and ends once Dispose
                // completes the collection. This loop therefore owns a thread of its own for the
                // plugin's lifetime and handles events strictly one at a time.
                foreach (var entityAction in _deliveryOrderChanges.GetConsumingEnumerable())
                {
                    try
                    {
                        // Waits before reading, so the state read is the one after the pause.
                        // Queued events wait their pauses one after another, so five queued events
                        // spend five delays in total before the last one is read.
                        Thread.Sleep(Settings.Default.delay);
                        var deliveryOrder = PluginContext.Operations.GetDeliveryOrderById(entityAction.Id);
                        var status = DeliveryChangesStatus.New;
                        DetectChanges(deliveryOrder, out status);
                        if (status == DeliveryChangesStatus.NoChanges)
                        {
                            continue;
                        }

                        switch (status)
                        {
                            case DeliveryChangesStatus.NoChanges:
                                PluginContext.Log.Info($"DeliveryOrderConfig {status}");
                                break;
                            case DeliveryChangesStatus.New:
                                // The first sighting of an order always arrives here as New,
                                // whatever its real delivery status.
                                PluginContext.Log.Info($"DeliveryOrderConfig {status} {_deliveryOrderConfig.NewDeliveryOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path} ");
                                this.ProcessNotificationSound(_deliveryOrderConfig.NewDeliveryOrder);
                                break;
                            case DeliveryChangesStatus.Confirmed:
                                PluginContext.Log.Info($"DeliveryOrderConfig {status} {(_deliveryOrderConfig.ConfirmedStateOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path)}");
                                this.ProcessNotificationSound(_deliveryOrderConfig.ConfirmedStateOrder);
                                break;
                            case DeliveryChangesStatus.CookingStarted:
                                PluginContext.Log.Info($"DeliveryOrderConfig {status} {(_deliveryOrderConfig.CookingStateOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path)}");
                                this.ProcessNotificationSound(_deliveryOrderConfig.CookingStateOrder);
                                break;
                            case DeliveryChangesStatus.CookingCompleted:
                                PluginContext.Log.Info($"DeliveryOrderConfig {status} {(_deliveryOrderConfig.PreparedStateOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path)}");
                                this.ProcessNotificationSound(_deliveryOrderConfig.PreparedStateOrder);
                                break;
                            case DeliveryChangesStatus.Packed:
                                PluginContext.Log.Info($"DeliveryOrderConfig {status} {(_deliveryOrderConfig.PackedStateOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path)}");
                                this.ProcessNotificationSound(_deliveryOrderConfig.PackedStateOrder);
                                break;
                            case DeliveryChangesStatus.OnWay:
                                PluginContext.Log.Info($"DeliveryOrderConfig {status} {(_deliveryOrderConfig.OnWayStateOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path)}");
                                this.ProcessNotificationSound(_deliveryOrderConfig.OnWayStateOrder);
                                break;
                            case DeliveryChangesStatus.Delivered:
                                PluginContext.Log.Info($"DeliveryOrderConfig {status} {(_deliveryOrderConfig.DeliveredStateOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path)}");
                                this.ProcessNotificationSound(_deliveryOrderConfig.DeliveredStateOrder);
                                break;
                            case DeliveryChangesStatus.Closed:
                                PluginContext.Log.Info($"DeliveryOrderConfig {status} {(_deliveryOrderConfig.ClosedStateOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path)}");
                                this.ProcessNotificationSound(_deliveryOrderConfig.ClosedStateOrder);
                                break;
                            case DeliveryChangesStatus.Cancelled:
                                PluginContext.Log.Info($"DeliveryOrderConfig {status} {(_deliveryOrderConfig.CancelledStateOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path)}");
                                this.ProcessNotificationSound(_deliveryOrderConfig.CancelledStateOrder);
                                break;
                            case DeliveryChangesStatus.Waiting:
                                PluginContext.Log.Info($"DeliveryOrderConfig {status} {(_deliveryOrderConfig.WaitingToShipStateOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path)}");
                                this.ProcessNotificationSound(_deliveryOrderConfig.WaitingToShipStateOrder);
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // An error is logged and the loop goes on with the next event.
                        PluginContext.Log.Error(e.ToString());
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }
        /// <summary>
        /// Balancer loop: plays a sound when the coarse BalanserStatus of a kitchen order changes.
        /// An Added event only records the first status, without a sound. A Changed event plays a
        /// sound only if the mapped status differs from the snapshot, and Removed events are
        /// ignored.
        /// </summary>
        private void HandleBalanserOrderChanges()
        {
            Task.Factory.StartNew(() =>
            {
                foreach (var entityAction in _balancerOrderChanges.GetConsumingEnumerable())
                {
                    Thread.Sleep(Settings.Default.delay);
                    PluginContext.Log.Info("Проверяем оповещения для балансира");
                    try
                    {
                        var kitchenOrder = PluginContext.Operations.GetKitchenOrderById(entityAction.Id);
                        var baseOrder = PluginContext.Operations.GetOrderById(kitchenOrder.BaseOrderId);

                        PluginContext.Log.Info($"Статус общий закааза {baseOrder.Status}");

                        // Events whose base order is deleted are skipped without touching the
                        // snapshot.
                        if (baseOrder.Status == OrderStatus.Deleted)
                        {
                            continue;
                        }

                        // Several processing statuses map to one BalanserStatus. A move between
                        // Idle and TimeToCook, which both map to Waiting, is therefore not a
                        // change.
                        var status = GetStatusForKitchenOrder(kitchenOrder.ProcessingStatus);

                        var hasChanges = false;
                        PluginContext.Log.Info($"БАЛАНСИР {kitchenOrder.Id} {status}");

                        if (entityAction.EventType == EntityEventType.Added)
                        {
                            StoreSnapshot(kitchenOrder.Id, status);                            
                        }
                        else if (entityAction.EventType == EntityEventType.Changed)
                        {
                            // If a Changed event arrives for an order never seen as Added,
                            // DetectChanges stores it and reports a change, so its sound plays.
                            DetectChanges(kitchenOrder.Id, status, out hasChanges);
                            if (hasChanges)
                            {
                                // HandleBalanserOrderStatus checks again that the balancer section
                                // is still enabled.
                                this.HandleBalanserOrderStatus(status);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Info(e.Message);
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Kitchen loop: if the base order is deleted, plays the removal sound once. Otherwise it
        /// plays the sound for the event type and then, if the processing status changed, the sound
        /// for that status.
        /// </summary>
        private void HandleKitchenOrderChanges()
        {
            Task.Factory.StartNew(() =>
            {
                foreach (var entityAction in _kitchenOrderChanges.GetConsumingEnumerable())
                {
                    try
                    {
                        Thread.Sleep(Settings.Default.delay);
                        var kitchenOrder = PluginContext.Operations.GetKitchenOrderById(entityAction.Id);

                        PluginContext.Log.Info("KitchenOrderConfig оповещение включено");
                        
                        var baseOrder = PluginContext.Operations.GetOrderById(kitchenOrder.BaseOrderId);

                        PluginContext.Log.Info($"Статус общий закааза {baseOrder.Status}");
                        // A deleted base order plays the removal sound only if _deletedOrders has
                        // no true entry for it. The lookup yields false when the id is missing, so
                        // the order loop need not have seen the deletion first.
                        if (baseOrder.Status == OrderStatus.Deleted)
                        {
                            var hasDeleted = false;
                            lock (_deletedOrders)
                            {
                                _deletedOrders.TryGetValue(kitchenOrder.BaseOrderId, out hasDeleted);
                            }
                            if (!hasDeleted)
                            {
                                PluginContext.Log.Info($"Оповещаем об удалении заказа {kitchenOrder.BaseOrderId} ");
                                PluginContext.Log.Info("KitchenOrder Removed " + _kitchenOrderConfig.RemovedKitchenOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path);
                                this.ProcessNotificationSound(_kitchenOrderConfig.RemovedKitchenOrder);
                                lock (_deletedOrders)
                                {
                                    // Marks the order announced, so later events for any kitchen
                                    // order of this base order are skipped.
                                    _deletedOrders[kitchenOrder.BaseOrderId] = true;
                                }
                                PluginContext.Log.Info($"оповестили что удален {kitchenOrder.BaseOrderId} ");
                            }
                            continue;
                        }

                        var hasChanges = false;

                        // On the first sighting of a kitchen order, hasChanges is true. An Added
                        // event therefore plays the "new" sound and then the sound for its current
                        // status as well.
                        this.DetectChanges(kitchenOrder.Id, kitchenOrder.ProcessingStatus, out hasChanges);

                        // The event-type sounds play before the status sound and do not depend on
                        // hasChanges.
                        switch (entityAction.EventType)
                        {
                            case EntityEventType.Added:
                                PluginContext.Log.Info($"KitchenOrderConfig {kitchenOrder.ProcessingStatus} {_kitchenOrderConfig.NewKitchenOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path}");
                                this.ProcessNotificationSound(_kitchenOrderConfig.NewKitchenOrder);
                                break;

                            case EntityEventType.Removed:
                                PluginContext.Log.Info("KitchenOrder Removed " + _kitchenOrderConfig.RemovedKitchenOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path);
                                this.ProcessNotificationSound(_kitchenOrderConfig.RemovedKitchenOrder);
                                break;
                        }

                        if (!hasChanges)
                        {
                            PluginContext.Log.Info("KitchenOrderConfig NoChanges");
                            continue;
                        }

                        // Each processing status has its own section, and statuses not listed play
                        // nothing.
                        switch (kitchenOrder.ProcessingStatus)
                        {
                            case KitchenOrderProcessingStatus.Idle:
                                PluginContext.Log.Info($"Статус общий закааза {baseOrder.Status} KitchenOrderConfig {kitchenOrder.ProcessingStatus}  {_kitchenOrderConfig.IdleKitchenOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path}");
                                this.ProcessNotificationSound(_kitchenOrderConfig.IdleKitchenOrder);
                                break;
                            case KitchenOrderProcessingStatus.Waiting:
                                PluginContext.Log.Info($"Статус общий закааза {baseOrder.Status} KitchenOrderConfig {kitchenOrder.ProcessingStatus}  {_kitchenOrderConfig.Processing1KitchenOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path}");
                                this.ProcessNotificationSound(_kitchenOrderConfig.Processing1KitchenOrder);
                                break;
                            case KitchenOrderProcessingStatus.TimeToCook:
                                PluginContext.Log.Info($"Статус общий закааза {baseOrder.Status} KitchenOrderConfig {kitchenOrder.ProcessingStatus} {_kitchenOrderConfig.Processing2KitchenOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path}");
                                this.ProcessNotificationSound(_kitchenOrderConfig.Processing2KitchenOrder);
                                break;
                            case KitchenOrderProcessingStatus.Printed:
                                PluginContext.Log.Info($"Статус общий закааза {baseOrder.Status} KitchenOrderConfig {kitchenOrder.ProcessingStatus} {_kitchenOrderConfig.Processing3KitchenOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path}");
                                this.ProcessNotificationSound(_kitchenOrderConfig.Processing3KitchenOrder);
                                break;
                            case KitchenOrderProcessingStatus.Processing:
                                PluginContext.Log.Info($"Статус общий закааза {baseOrder.Status} KitchenOrderConfig {kitchenOrder.ProcessingStatus}  {_kitchenOrderConfig.Processing4KitchenOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path}");
                                this.ProcessNotificationSound(_kitchenOrderConfig.Processing4KitchenOrder);
                                break;
                            case KitchenOrderProcessingStatus.Processed:
                                PluginContext.Log.Info($"KitchenOrderConfig {kitchenOrder.ProcessingStatus}  {_kitchenOrderConfig.ProcessedKitchenOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path}");
                                this.ProcessNotificationSound(_kitchenOrderConfig.ProcessedKitchenOrder);
                                break;
                            case KitchenOrderProcessingStatus.Served:
                                PluginContext.Log.Info($"KitchenOrderConfig {kitchenOrder.ProcessingStatus}  {_kitchenOrderConfig.ServedKitchenOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path}");
                                this.ProcessNotificationSound(_kitchenOrderConfig.ServedKitchenOrder);
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Error(e.ToString());
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }
        /// <summary>
        /// Order loop: records base orders seen as deleted in _deletedOrders with false, so the
        /// kitchen loop knows the deletion is not yet announced. It plays no sounds.
        /// </summary>
        private void HandleOrderChanges()
        {
            Task.Factory.StartNew(() =>
            {
                foreach (var orderId in _orderChanges.GetConsumingEnumerable())
                {
                    try
                    {
                        Thread.Sleep(Settings.Default.delay);
                        // A null result from TryGetOrderById is simply skipped by the check below.
                        var baseOrder = PluginContext.Operations.TryGetOrderById(orderId);

                        if (baseOrder != null && baseOrder.Status == OrderStatus.Deleted)
                        {
                            PluginContext.Log.Info($"Удалили заказ {orderId} ");
                            lock (_deletedOrders)
                            {
                                // Only a missing key is added, so an existing true entry stays
                                // true and an announced order is not announced again.
                                if (!_deletedOrders.ContainsKey(orderId))
                                {
                                    PluginContext.Log.Info($"Пока не оповестили что удален {orderId} ");
                                    _deletedOrders[orderId] = false;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Error(e.ToString());
                    }
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Only Removed and Changed events are queued, and Added orders are ignored. Ids are queued
        /// whatever the per-section settings are.
        /// </summary>
        private void OrderChangedNotification(EntityChangedEventArgs<IOrder> args)
        {
            if (args.EventType == EntityEventType.Removed || args.EventType == EntityEventType.Changed)
            {
                _orderChanges.Add(args.Entity.Id);
            }
        }
        /// <summary>
        /// Timer callback on a thread-pool thread. It reads the delivery section straight from the
        /// current config, not from the copy held in _deliveryOrderConfig. A late order plays the
        /// timeout sound on every tick until its stored snapshot gets a cooking finish time or a
        /// cancelled or closed status, so the sound repeats every five minutes.
        /// </summary>
        private void CheckDelayCallback(object state)
        {
            PluginContext.Log.Info($"CheckDelayCallback");
            var v1 = _currentConfig.Versions as V1;
            if (v1 != null)
            {
                if (!v1.DeliveryOrderConfig.IsEnable)
                {
                    return;
                }
                else
                {
                    var orderDelayConfig = v1.DeliveryOrderConfig;
                    try
                    {
                        // Only snapshots without a known cooking finish time are checked. Once the
                        // finish time is recorded, or the order is cancelled or closed, the order is
                        // no longer reported as late. The list is taken under the lock that the
                        // delivery queue stores snapshots with.
                        List<KeyValuePair<Guid, DeliverySnapshot>> over;
                        lock (_orderDeliverySnapshots)
                        {
                            over = _orderDeliverySnapshots.Where(x => x.Value.OrderCookingFinishTime == null
                                && x.Value.Status != DeliveryChangesStatus.Cancelled
                                && x.Value.Status != DeliveryChangesStatus.Closed).ToList();
                        }
                        foreach (var item in over)
                        {
                            // Late means that Now is past CookingCompletedTime plus the timeout in
                            // minutes. Example: an expected completion of 12:25 and a timeout of
                            // 10 make the order late after 12:35; at 12:40 the sum is 12:25 −
                            // 12:40 + 0:10 = −0:05, which is below zero.
                            var isOver = (item.Value.CookingCompletedTime - DateTime.Now
                                          + TimeSpan.FromMinutes(Settings.Default.timeout)) < TimeSpan.Zero;
                            PluginContext.Log.Info(
                                    $"Время для orderId: {item.Key} истекло: {isOver}");
                            if (isOver)
                            {
                                PluginContext.Log.Info("Опаздывает заказ " + item.Key);
                                // Plays one sound per late order, so three late orders give three
                                // sounds on one tick.
                                this.ProcessNotificationSound(orderDelayConfig.TimeOutStateOrder);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        PluginContext.Log.Error(e.ToString());
                    }
                }

            }
        }

        /// <summary>
        /// Menu action: lists the active output devices, writes their names to a text file in the
        /// plugin data folder, shows them in a popup and then opens that folder.
        /// </summary>
        private void DeviceButtonClick((IViewManager viewManager, IReceiptPrinter printer) tuple)
        {
            try
            {
                var path = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "Доступные устройства.txt");
                var message = "";
                var devices = DigitalVoicePlugin.GetAudioDevices().ToList();

                PluginContext.Log.Info($"Найдено {devices.Count} устройств");

                var deviceNames = devices.Select(x => x.DeviceFriendlyName);

                // Passing false overwrites the file, so it holds only the devices found now.
                using (StreamWriter sw = new StreamWriter(path, false))
                {
                    foreach (var name in deviceNames)
                    {
                        sw.WriteLine(name);
                        message += name + "\r\n";
                    }
                }


                // The popup lists the same names that were written to the file.
                tuple.viewManager.ShowOkPopup("Доступные устройства получены", "После нажатия кнопки ОК откроется папка с файлом Доступные устройства.txt\r\n\r\n" + message, null);

                var directoryName = Path.GetDirectoryName(path);
                // Starting a folder path opens it in the shell's file browser.
                Process.Start(directoryName);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error(e.ToString());
            }
        }

        /// <summary>
        /// Returns only active render (playback) endpoints, leaving out disabled, unplugged and
        /// capture devices. Their friendly names are what the menu action lists.
        /// </summary>
        public static MMDevice[] GetAudioDevices()
        {
            return
                new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active)
                    .ToArray();
        }

        /// <summary>
        /// Plays the balancer section's sound for a status. Nothing plays if the config is not V1
        /// or the section is disabled at playback time.
        /// </summary>
        private void HandleBalanserOrderStatus(BalanserStatus status)
        {
            PluginContext.Log.Info("HandleBalanserOrderStatus");
            var v1 = _currentConfig.Versions as V1;
            if (v1 != null)
            {
                if (!v1.BalanserConfig.IsEnable)
                {
                    return;
                }
                PluginContext.Log.Info("БАЛАНСИР оповещение включено");

                var balanserConfig = v1.BalanserConfig;
                switch (status)
                {
                    case BalanserStatus.Waiting:
                        PluginContext.Log.Info($"BalanserConfig {status} {balanserConfig.WaitingStateOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path}");
                        this.ProcessNotificationSound(balanserConfig.WaitingStateOrder);
                        break;
                    case BalanserStatus.TimeToCook:
                        PluginContext.Log.Info($"BalanserConfig {status} {balanserConfig.TimeToCookStateOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path}");
                        this.ProcessNotificationSound(balanserConfig.TimeToCookStateOrder);
                        break;
                    case BalanserStatus.Processing:
                        PluginContext.Log.Info($"BalanserConfig {status} {balanserConfig.ProcessingStateOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path}");
                        this.ProcessNotificationSound(balanserConfig.ProcessingStateOrder);
                        break;
                    case BalanserStatus.Served:
                        PluginContext.Log.Info($"BalanserConfig {status} {balanserConfig.ServedStateOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path}");
                        this.ProcessNotificationSound(balanserConfig.ServedStateOrder);
                        break;
                    case BalanserStatus.Processed:
                        PluginContext.Log.Info($"BalanserConfig {status} {balanserConfig.ProcessedStateOrder.Sounds.FirstOrDefault(x => x.IsEnable)?.Path}");
                        this.ProcessNotificationSound(balanserConfig.ProcessedStateOrder);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Runs on the platform's notification thread and enqueues nothing unless the config
        /// version is V1. It feeds the balancer queue and the kitchen queue independently, each
        /// when its own section is enabled.
        /// </summary>
        private void KitchenOrderChangedNotification(EntityChangedEventArgs<IKitchenOrder> args)
        {
            PluginContext.Log.Info("KitchenOrderChangedNotification");
            PluginContext.Log.Info(args.EventType.ToString() + " " + args.Entity.ProcessingStatus.ToString());

            var v1 = _currentConfig.Versions as V1;
            if (v1 != null)
            {
                if (v1.BalanserConfig.IsEnable)
                {
                    _balancerOrderChanges.Add(new EntityAction { Id = args.Entity.Id, EventType = args.EventType });
                }

                // When the kitchen section is off, the method returns here, after the balancer
                // event may already have been queued.
                if (!v1.KitchenOrderConfig.IsEnable)
                {
                    return;
                }
                // The kitchen section is copied before enqueueing, so the loop sees at least this
                // version when it handles the event.
                _kitchenOrderConfig = v1.KitchenOrderConfig;
                _kitchenOrderChanges.Add(new EntityAction { Id = args.Entity.Id, EventType = args.EventType });
            }
        }
        /// <summary>
        /// Folds kitchen processing statuses into BalanserStatus: Idle becomes Waiting, Waiting
        /// becomes TimeToCook, and Processing, Processed and Served keep their names. Anything
        /// else, such as TimeToCook or Printed, becomes Waiting.
        /// </summary>
        public static BalanserStatus GetStatusForKitchenOrder(KitchenOrderProcessingStatus state)
        {
            switch (state)
            {
                case KitchenOrderProcessingStatus.Idle:
                    return BalanserStatus.Waiting;
                case KitchenOrderProcessingStatus.Waiting:
                    return BalanserStatus.TimeToCook;
                case KitchenOrderProcessingStatus.Processing:
                    return BalanserStatus.Processing;
                case KitchenOrderProcessingStatus.Processed:
                    return BalanserStatus.Processed;
                case KitchenOrderProcessingStatus.Served:
                    return BalanserStatus.Served;
                default:
                    return BalanserStatus.Waiting;
            }
        }

        /// <summary>
        /// Reports a change on first sight, storing the status, or when the status differs from the
        /// stored one. An equal status leaves the snapshot as it is and hasChanges false.
        /// </summary>
        private void DetectChanges(Guid orderId, BalanserStatus status, out bool hasChanges)
        {

            hasChanges = false;
            BalanserSnapshot snapshot;
            if (!this._orderBalanserSnapshots.TryGetValue(orderId, out snapshot))
            {
                this.StoreSnapshot(orderId, status);
                hasChanges = true;
                return;
            }

            if (snapshot.Status != status)
            {
                PluginContext.Log.Info($"Сменился статус заказ с балансира с {snapshot.Status} на  {status}");
                this.StoreSnapshot(orderId, status);
                hasChanges = true;
            }
        }
        private void StoreSnapshot(Guid orderId, BalanserStatus status)
        {
            this._orderBalanserSnapshots[orderId] = new BalanserSnapshot { Status = status };
        }

        /// <summary>
        /// Same rule for raw kitchen statuses: first sight counts as a change and stores the
        /// status.
        /// </summary>
        private void DetectChanges(Guid orderId, KitchenOrderProcessingStatus status, out bool hasChanges)
        {
            PluginContext.Log.Info($"DetectChanges");
            hasChanges = false;
            KitchenOrderSnapshot snapshot;
            if (!this._orderKitchenSnapshots.TryGetValue(orderId, out snapshot))
            {
                this.StoreSnapshot(orderId, status);
                hasChanges = true;
                return;
            }

            if (snapshot.Status != status)
            {
                PluginContext.Log.Info($"Сменился статус кухонного заказа с  с {snapshot.Status} на  {status}");
                this.StoreSnapshot(orderId, status);
                hasChanges = true;
            }
        }

        private void StoreSnapshot(Guid orderId, KitchenOrderProcessingStatus status)
        {
            this._orderKitchenSnapshots[orderId] = new KitchenOrderSnapshot { Status = status };
        }
        /// <summary>
        /// Queues every delivery event type, after refreshing the section copy.
        /// </summary>
        private void DeliveryOrderChangedNotification(EntityChangedEventArgs<IDeliveryOrder> args)
        {
            PluginContext.Log.Info("DeliveryOrderChangedNotification");
            PluginContext.Log.Info(args.EventType.ToString() + " " + args.Entity.DeliveryStatus.ToString());
            var v1 = _currentConfig.Versions as V1;
            if (v1 != null)
            {
                if (!v1.DeliveryOrderConfig.IsEnable)
                {
                    return;
                }

                _deliveryOrderConfig = v1.DeliveryOrderConfig;
                _deliveryOrderChanges.Add(new EntityAction { Id = args.Entity.Id, EventType = args.EventType });
            }
        }
        /// <summary>
        /// Derives the delivery status change and the expected cooking times. The first sighting
        /// stores New. Later calls compute the status with GetDeliveryStatus and store a new
        /// snapshot only when it differs, which is also the only time the cooking times are
        /// refreshed.
        /// </summary>
        void DetectChanges(IDeliveryOrder order, out DeliveryChangesStatus deliveryChangesStatus)
        {
            PluginContext.Log.Info($"DetectChanges");
            deliveryChangesStatus = DeliveryChangesStatus.NoChanges;
            // Takes the first kitchen order whose base order is this delivery; any other kitchen
            // orders for it are not considered.
            var kitchenOrder = PluginContext.Operations.GetKitchenOrders(false).FirstOrDefault(x => x.BaseOrderId == order.Id);
            var baseOrder = PluginContext.Operations.GetOrderById(order.Id);
            // Start time is the earliest Processing1BeginTime among the kitchen items; nulls sort
            // first and are skipped. Failing that, it is the print time of an order item found by
            // sorting JustAdded items last and taking the last one. Failing that, it is the bill
            // time.
            var cookingStartTime =
                kitchenOrder?.Items?
                    .OrderBy(x => x.Processing1BeginTime)
                    .FirstOrDefault(x => x.Processing1BeginTime.HasValue)?.Processing1BeginTime ??
                order.Items?.OrderBy(x => x.Status == OrderItemStatus.JustAdded)
                    .LastOrDefault()?.PrintTime ??
                order.BillTime;

            // The finish time is known only once every kitchen item has a completion time, and is
            // then the latest of them; otherwise it is null.
            var cookingFinishTime =
                kitchenOrder?.Items != null && kitchenOrder.Items.All(x => x.ProcessingCompleteTime.HasValue)
                    ? kitchenOrder?.Items?.OrderBy(x => x.ProcessingCompleteTime)
                        .LastOrDefault(x => x.ProcessingCompleteTime.HasValue)?.ProcessingCompleteTime
                    : null;

            // The longest CookingTime of any kitchen item.
            var maxCookingTime =
                kitchenOrder?.Items?.OrderBy(x => x.CookingTime)
                    .LastOrDefault(x => x.CookingTime.HasValue)?.CookingTime;

            // Without a start time or a cooking time, the expected completion is the time of this
            // call. Example: a start of 12:00 and a longest cooking time of 25 minutes give 12:25.
            var cookingCompletedTime = DateTime.Now;
            // Falls back to the order's own CookingFinishTime when the kitchen items do not give
            // one.
            var orderCookingFinishTime = cookingFinishTime ?? order.CookingFinishTime;

            if (cookingStartTime.HasValue && maxCookingTime.HasValue)
            {
                cookingCompletedTime = cookingStartTime.Value + maxCookingTime.Value;
            }

            DeliverySnapshot snapshot;
            if (!this._orderDeliverySnapshots.TryGetValue(order.Id, out snapshot))
            {
                deliveryChangesStatus = DeliveryChangesStatus.New;
                this.StoreSnapshot(order.Id, deliveryChangesStatus, cookingCompletedTime, orderCookingFinishTime);
                return;
            }

            // baseOrder comes from GetOrderById with the delivery's id and is used here only for
            // its Deleted status.
            deliveryChangesStatus = GetDeliveryStatus(order, kitchenOrder, baseOrder.Status);

            if (deliveryChangesStatus == snapshot.Status)
            {
                deliveryChangesStatus = DeliveryChangesStatus.NoChanges;
                return;
            }
            else
            {
                PluginContext.Log.Info($"Сменился статус доставки с {snapshot.Status} на  {deliveryChangesStatus}");
                this.StoreSnapshot(order.Id, deliveryChangesStatus, cookingCompletedTime, orderCookingFinishTime);
            }
        }

        /// <summary>
        /// Checks in a fixed precedence: deletion or cancellation first, then the New, on-the-way,
        /// delivered and closed delivery states, then kitchen item states, then WaitToShip, with
        /// Confirmed as the last resort. A delivery waiting to ship whose items are all packed
        /// therefore reports Packed.
        /// </summary>
        private DeliveryChangesStatus GetDeliveryStatus(IDeliveryOrder order,
            IKitchenOrder kitchenOrder,
            OrderStatus baseOrderStatus)
        {
            PluginContext.Log.Info($"DeliveryChangesStatus");
            if (baseOrderStatus == OrderStatus.Deleted ||
                order.DeliveryStatus == DeliveryStatus.Cancelled)
            {
                return DeliveryChangesStatus.Cancelled;
            }
            if (order.DeliveryStatus == DeliveryStatus.New)
            {
                return DeliveryChangesStatus.New;
            }
            if (order.DeliveryStatus == DeliveryStatus.OnWayInClient)
            {
                return DeliveryChangesStatus.OnWay;
            }
            if (order.DeliveryStatus == DeliveryStatus.Delivered)
            {
                return DeliveryChangesStatus.Delivered;
            }
            if (order.DeliveryStatus == DeliveryStatus.Closed)
            {
                return DeliveryChangesStatus.Closed;
            }

            if (kitchenOrder != null)
            {
                // All is true for an empty item list, so a kitchen order without items reports
                // Packed.
                if (kitchenOrder.Items.All(x => x.ProcessingStatus == KitchenOrderItemProcessingStatus.Packed))
                {
                    return DeliveryChangesStatus.Packed;
                }
                if (kitchenOrder.Items.All(x => x.ProcessingStatus == KitchenOrderItemProcessingStatus.Processed))
                {
                    return DeliveryChangesStatus.CookingCompleted;
                }
                // Any item still in progress gives CookingStarted. Example: one item Processed and
                // one Processing gives CookingStarted.
                if (kitchenOrder.Items.Any(x => x.ProcessingStatus == KitchenOrderItemProcessingStatus.Waiting
                                                || x.ProcessingStatus == KitchenOrderItemProcessingStatus.TimeToCook
                                                || x.ProcessingStatus == KitchenOrderItemProcessingStatus.Printed
                                                || x.ProcessingStatus == KitchenOrderItemProcessingStatus.Processing))
                {
                    return DeliveryChangesStatus.CookingStarted;
                }
                if (kitchenOrder.Items.Any(x => x.ProcessingStatus == KitchenOrderItemProcessingStatus.Idle))
                {
                    return DeliveryChangesStatus.Confirmed;
                }
            }


            // Reached when there is no kitchen order, or when its items are only a mix of Packed
            // and Processed.
            if (order.DeliveryStatus == DeliveryStatus.WaitToShip)
            {
                return DeliveryChangesStatus.Waiting;
            }

            return DeliveryChangesStatus.Confirmed;
        }

        /// <summary>
        /// Replaces the whole snapshot under the lock that the timer scan uses.
        /// </summary>
        private void StoreSnapshot(Guid orderId, DeliveryChangesStatus deliveryStatus, DateTime cookingCompletedTime,
            DateTime? orderCookingFinishTime)
        {
            PluginContext.Log.Info($"StoreSnapshot");
            lock (_orderDeliverySnapshots)
            {
                this._orderDeliverySnapshots[orderId] = new DeliverySnapshot
                {
                    Status = deliveryStatus,
                    CookingCompletedTime = cookingCompletedTime,
                    OrderCookingFinishTime = orderCookingFinishTime
                };
            }
        }

        /// <summary>
        /// Plays the first enabled sound of a section on the section's device. A disabled section
        /// is logged. An enabled section with no enabled sound or an empty path plays nothing and
        /// logs nothing.
        /// </summary>
        private void ProcessNotificationSound(SoundConfig notificationConfig)
        {
            PluginContext.Log.Info("ProcessNotificationSound");
            if (notificationConfig.IsEnable)
            {
                var soundPath = notificationConfig.Sounds.FirstOrDefault(s => s.IsEnable)?.Path;
                if (!string.IsNullOrEmpty(soundPath))
                {
                    this.Notify(soundPath, notificationConfig.DeviceName);
                }
            }
            else
            {
                PluginContext.Log.Info("Для " + notificationConfig.Name + " Оповещение выключено");
            }
        }
        /// <summary>
        /// A null device name is passed on to the player as it is.
        /// </summary>
        private void Notify(string path, string deviceName = null)
        {
            PluginContext.Log.Info("Пытаемся вопроизвести Звук " + path + " Устройство " + deviceName);            
            _player.Play(path, deviceName);
        }

        /// <summary>
        /// Subscriptions are released first, so no new events arrive, and then the timer is
        /// stopped. The player is disposed right after the queues are completed, without waiting
        /// for the loops.
        /// </summary>
        public void Dispose()
        {
            PluginContext.Log.Info("Dispose");
            while (this.subscriptions.Count > 0)
            {
                this.subscriptions.Pop().Dispose();
            }
            this.timer?.Dispose();
            // Completing the queues ends their loops once what is queued has been handled.
            _orderChanges.CompleteAdding();
            _kitchenOrderChanges.CompleteAdding();
            _balancerOrderChanges.CompleteAdding();
            _deliveryOrderChanges.CompleteAdding();
            _player.Dispose();
        }
    }
}
