using Newtonsoft.Json;
using Resto.Front.Api.DigitalVoice.Attributes;
using Resto.Front.Api.DigitalVoice.Enums;
using System.Collections.Generic;

namespace Resto.Front.Api.DigitalVoice.Models.Configs
{
    /// <summary>
    /// The only config version that VersionConverter can read; VersionType must stay "V1" or
    /// loading throws.
    /// </summary>
    public class V1 : IVersion
    {
        /// <summary>
        /// VersionConverter reads this value to choose the concrete type, so renaming it breaks
        /// loading of saved files.
        /// </summary>
        public string VersionType { get; set; } = "V1";
        public BalanserConfig BalanserConfig { get; set; } = new BalanserConfig();
        public KitchenOrderConfig KitchenOrderConfig { get; set; } = new KitchenOrderConfig();
        public DeliveryOrderConfig DeliveryOrderConfig { get; set; } = new DeliveryOrderConfig();
    }

    /// <summary>
    /// Sound settings for one stage. Name holds the display label and is filled by PluginConfig
    /// from the PropertyName attribute, or from the property name when none is set.
    /// </summary>
    public class SoundConfig
    {
        public string Name { get; set; }
        /// <summary>
        /// An empty string stands for "no device chosen", so consumers must check for empty, not
        /// null.
        /// </summary>
        public string DeviceName { get; set; } = "";
        /// <summary>
        /// Starts with one Sound entry. On load the saved list replaces it, rather than being added
        /// after it as Newtonsoft.Json does by default.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<Sound> Sounds { get; set; } = new List<Sound> { new Sound() };
        public bool IsEnable { get; set; } = true;
    }

    public class Sound
    {
        private string _path;
        private bool _isEnable;

        /// <summary>
        /// Assigning null stores "new.mp3" instead, so a missing or null path in the JSON never
        /// leaves Path null.
        /// </summary>
        public string Path
        {
            get => _path;
            set => _path = value ?? "new.mp3";
        }

        public bool IsEnable
        {
            get => _isEnable;
            set => _isEnable = value;
        }
    }

    /// <summary>
    /// Sound settings for each BalanserStatus stage. The PropertyName labels become the SoundConfig
    /// names shown for each stage.
    /// </summary>
    public class BalanserConfig
    {
        public bool IsEnable { get; set; }

        /// <summary>
        /// Стадия обработки заказа после завершения ожидания
        /// </summary>
        [PropertyName("Ожидает")]
        public WaitingStateOrder WaitingStateOrder { get; set; } = new WaitingStateOrder();

        /// <summary>
        /// Стадия обработки заказа после открытия заказа
        /// </summary>
        [PropertyName("Пора готовить")]
        public TimeToCookStateOrder TimeToCookStateOrder { get; set; } = new TimeToCookStateOrder();

        /// <summary>
        /// The only stage here without a summary. It corresponds to BalanserStatus.Processing.
        /// </summary>
        [PropertyName("Сборка")]
        public ProcessingStateOrder ProcessingStateOrder { get; set; } = new ProcessingStateOrder();

        /// <summary>
        /// Стадия обработки заказа после упаковки
        /// </summary>
        [PropertyName("Выдача")]
        public ServedStateOrder ServedStateOrder { get; set; } = new ServedStateOrder();

        /// <summary>
        /// Стадия обработки заказа после завершения упаковки
        /// </summary>
        [PropertyName("Вручен")]
        public ProcessedStateOrder ProcessedStateOrder { get; set; } = new ProcessedStateOrder();
    }

    /// <summary>
    /// Настройки звуков, проигрываемых для стадий обработки заказа в состоянии Готовка
    /// </summary>
    public class ProcessingStateOrder : SoundConfig
    {
    }

    /// <summary>
    /// Each stage has its own subclass, so each property has a distinct type while sharing the
    /// SoundConfig shape.
    /// </summary>
    public class WaitingStateOrder : SoundConfig
    {
    }

    public class TimeToCookStateOrder : SoundConfig
    {
    }

    public class ServedStateOrder : SoundConfig
    {
    }

    public class ProcessedStateOrder : SoundConfig
    {
    }

    /// <summary>
    /// Настройки для Стола/Списка заказов
    /// </summary>
    public class KitchenOrderConfig
    {
        /// <summary>
        /// Off by default, unlike DeliveryOrderConfig, whose IsEnable starts as true.
        /// </summary>
        public bool IsEnable { get; set; }

        /// <summary>
        /// Стадия обработки заказа после получения нового заказа
        /// </summary>
        [PropertyName("Новый заказ")]
        public NewKitchenOrder NewKitchenOrder { get; set; } = new NewKitchenOrder();

        /// <summary>
        /// Стадия обработки заказа после отмены или удаления заказа
        /// </summary>
        [PropertyName("Заказ отменён или удалён из обработки")]
        public RemovedKitchenOrder RemovedKitchenOrder { get; set; } = new RemovedKitchenOrder();

        /// <summary>
        /// Стадия ожидания начала приготовления заказа
        /// </summary>
        [PropertyName("Заказ поступил, ожидается начало его приготовления")]
        public IdleKitchenOrder IdleKitchenOrder { get; set; } = new IdleKitchenOrder();

        /// <summary>
        /// Стадия приготовления заказа
        /// </summary>
        [PropertyName("Готовится_1")]
        public Processing1KitchenOrder Processing1KitchenOrder { get; set; } = new Processing1KitchenOrder();

        /// <summary>
        /// Стадия приготовления заказа
        /// </summary>
        [PropertyName("Готовится_2")]
        public Processing2KitchenOrder Processing2KitchenOrder { get; set; } = new Processing2KitchenOrder();

        /// <summary>
        /// Стадия приготовления заказа
        /// </summary>
        [PropertyName("Готовится_3")]
        public Processing3KitchenOrder Processing3KitchenOrder { get; set; } = new Processing3KitchenOrder();

        /// <summary>
        /// Стадия приготовления заказа
        /// </summary>
        [PropertyName("Готовится_4")]
        public Processing4KitchenOrder Processing4KitchenOrder { get; set; } = new Processing4KitchenOrder();

        /// <summary>
        /// Стадия обработки заказа после готовки заказа
        /// </summary>
        [PropertyName("Заказ полностью приготовлен")]
        public ProcessedKitchenOrder ProcessedKitchenOrder { get; set; } = new ProcessedKitchenOrder();

        /// <summary>
        /// Стадия обработки заказа после передачи заказа клиенту
        /// </summary>
        [PropertyName("Заказ передан клиенту")]
        public ServedKitchenOrder ServedKitchenOrder { get; set; } = new ServedKitchenOrder();
    }

    /// <summary>
    /// Игнорируемый удалённый заказ
    /// </summary>
    public class RemovedKitchenOrder : SoundConfig
    {
    }

    /// <summary>
    /// Состояние нового заказа
    /// </summary>
    public class NewKitchenOrder : SoundConfig
    {
    }

    /// <summary>
    /// Состояние ожидания перед приготовлением заказа
    /// </summary>
    public class IdleKitchenOrder : SoundConfig
    {
    }

    /// <summary>
    /// Состояние заказа после начала его готовки
    /// </summary>
    public class Processing1KitchenOrder : SoundConfig
    {
    }

    /// <summary>
    /// Состояние заказа после начала его готовки
    /// </summary>
    public class Processing2KitchenOrder : SoundConfig
    {
    }

    /// <summary>
    /// Состояние заказа после начала его готовки
    /// </summary>
    public class Processing3KitchenOrder : SoundConfig
    {
    }

    /// <summary>
    /// Состояние заказа после начала его готовки
    /// </summary>
    public class Processing4KitchenOrder : SoundConfig
    {
    }

    /// <summary>
    /// Состояние заказа после того как клиент его забрал
    /// </summary>
    public class ServedKitchenOrder : SoundConfig
    {
    }

    /// <summary>
    /// Состояние заказа после того как он приготовлен
    /// </summary>
    public class ProcessedKitchenOrder : SoundConfig
    {
    }

    /// <summary>
    /// Настройки заказов Доставка
    /// </summary>
    public class DeliveryOrderConfig
    {
        /// <summary>
        /// Маркер доставка
        /// </summary>
        public bool IsEnable { get; set; } = true;

        /// <summary>
        /// Стадия обработки заказа после получения нового заказа
        /// </summary>
        [PropertyName("Заказ поступил в систему доставки")]
        public NewDeliveryOrder NewDeliveryOrder { get; set; } = new NewDeliveryOrder();

        /// <summary>
        /// Стадия обработки заказа после подтверждения заказа
        /// </summary>
        [PropertyName("Заказ подтверждён для дальнейшей обработки")]
        public ConfirmedStateOrder ConfirmedStateOrder { get; set; } = new ConfirmedStateOrder();

        /// <summary>
        /// Стадия обработки заказа после начала приготовления заказа
        /// </summary>
        [PropertyName("Заказ находится в процессе подготовки к доставке")]
        public PreparingStateOrder CookingStateOrder { get; set; } = new PreparingStateOrder();

        /// <summary>
        /// Стадия обработки заказа после завершения приготовления заказа
        /// </summary>
        [PropertyName("Заказ подготовлен для отправки")]
        public PreparedStateOrder PreparedStateOrder { get; set; } = new PreparedStateOrder();

        /// <summary>
        /// Стадия обработки заказа после упаковки заказа
        /// </summary>
        [PropertyName("Заказ собран и готов к отправке")]
        public AssembledStateOrder PackedStateOrder { get; set; } = new AssembledStateOrder();

        /// <summary>
        /// Стадия обработки заказа после ожидания
        /// </summary>
        [PropertyName("Заказ ожидает отправки курьером")]
        public WaitingToShipStateOrder WaitingToShipStateOrder { get; set; } = new WaitingToShipStateOrder();

        /// <summary>
        /// Стадия обработки заказа после отправки заказа курьером
        /// </summary>
        [PropertyName("Заказ находится в процессе доставки")]
        public OnWayStateOrder OnWayStateOrder { get; set; } = new OnWayStateOrder();

        /// <summary>
        /// Стадия обработки заказа после завершения доставки заказа
        /// </summary>
        [PropertyName("Заказ доставлен клиенту")]
        public DeliveredStateOrder DeliveredStateOrder { get; set; } = new DeliveredStateOrder();

        /// <summary>
        /// Стадия обработки заказа после завершения заказа
        /// </summary>
        [PropertyName("Заказ завершён")]
        public ClosedStateOrder ClosedStateOrder { get; set; } = new ClosedStateOrder();

        /// <summary>
        /// Стадия обработки заказа после отмены или удаления заказа
        /// </summary>
        [PropertyName("Заказ отменён или удалён из системы доставки")]
        public CancelledStateOrder CancelledStateOrder { get; set; } = new CancelledStateOrder();

        /// <summary>
        /// Стадия обработки заказа после того, как истечет заявленное клиенту время доставки
        /// </summary>
        [PropertyName("Истекшее время ожидания")]
        public TimeOutStateOrder TimeOutStateOrder { get; set; } = new TimeOutStateOrder();
    }

    /// <summary>
    /// Subclasses carry no members of their own; they only give each delivery stage its own type.
    /// </summary>
    public class TimeOutStateOrder : SoundConfig
    {
    }

    public class NewDeliveryOrder : SoundConfig
    {
    }

    public class CancelledStateOrder : SoundConfig
    {
    }

    /// <summary>
    /// DeliveryOrderConfig has no property of this type, so it never appears in the saved config.
    /// </summary>
    public class UnconfirmedStateOrder : SoundConfig
    {
    }

    public class ConfirmedStateOrder : SoundConfig
    {
    }

    public class PreparingStateOrder : SoundConfig
    {
    }

    public class PreparedStateOrder : SoundConfig
    {
    }

    public class AssembledStateOrder : SoundConfig
    {
    }

    public class WaitingToShipStateOrder : SoundConfig
    {
    }

    public class OnWayStateOrder : SoundConfig
    {
    }

    public class DeliveredStateOrder : SoundConfig
    {
    }

    public class ClosedStateOrder : SoundConfig
    {
    }
}
