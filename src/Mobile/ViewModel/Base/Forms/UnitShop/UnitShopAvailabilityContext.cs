using System;

using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;

namespace Assets.Mobile.ViewModel.Base.Forms.UnitShop
{
    using Assets.Core.Model.Gameplay;

    /// <summary>
    /// Training availability for one troop group: the queue time left under the group's hour limit
    /// and how many units can still be queued.
    /// </summary>
    public class UnitShopAvailabilityContext : RefreshableContext, ISettableContext<TroopsGroupId>
    {
        /// <summary>
        /// Доступен ли процесс тренировки
        /// </summary>
        public readonly BoolProperty TrainingIsAvaliable = new BoolProperty();

        /// <summary>
        /// Хранит время начала доступности процесса тренировки
        /// </summary>
        public readonly StringProperty AvaliableTrainingTime = new StringProperty();

        /// <summary>
        /// Хранит количество юнитов, доступных для тренировки
        /// </summary>
        public readonly LongProperty AvailableCount = new LongProperty();

        /// <summary>
        /// Переменная для подсчета текущего времени выполняющихся тренировок
        /// </summary>
        private TimeSpan _trainingTimeLimitation;

        private TroopsGroupId _groupId;

        /// <summary>
        /// Подписывает контекст на обновление при нормализации данных пользователя.
        /// </summary>
        /// <param name="user">
        /// Пользователь, содержащий данные.
        /// </param>
        protected override void Subscribe(UserReadGuard user)
        {
            // Normalization triggers RefreshOnNormalized, so the time and count follow queue
            // changes.
            this.Subscriber.EnableOnNormalized(user);
        }

        /// <summary>
        /// Only stores the id. Initialize and refresh read it, and before Set they use the default
        /// TroopsGroupId value.
        /// </summary>
        public void Set(TroopsGroupId groupId)
        {
            this._groupId = groupId;
        }

        protected override void Initialize(UserReadGuard user)
        {
            var limitationValue = 0d;
            // With a null dictionary or a missing key, TryGetValue leaves 0 hours, so training
            // shows as unavailable.
            if (user.ConstructionData.TroopsQueueHoursLimit != null)
            {
                user.ConstructionData.TroopsQueueHoursLimit.TryGetValue((int)this._groupId, out limitationValue);
            }

            // For example, 2.5 hours gives 9000 seconds, so training is available.
            this._trainingTimeLimitation = TimeSpan.FromHours(limitationValue);
            this.TrainingIsAvaliable.Set(this._trainingTimeLimitation.TotalSeconds > 0);
        }
        /// <summary>
        /// Рассчитывает время доступности процесса тренировки, время, необходимое для выполнения всех тренировок данной группы, количество юнитов, доступных к тренировки. 
        /// </summary>
        /// <param name="user">
        /// Пользователь, содержащий данные.
        /// </param>
        protected override void RefreshOnNormalized(UserReadGuard user)
        {
            var spentTime = user.Troops.Factory.GetGroupQueueTime(this._groupId);

            // The time shown is the limit minus the group's queued time. An 8 h limit with 3 h
            // queued shows 5 h.
            this.AvaliableTrainingTime.Set(FormatHelper.GetDateTimeString(this._trainingTimeLimitation - spentTime, DateFormatModes.Full));
            long limitationValue = 0;
            if (user.ConstructionData.TroopsQueueCountLimit != null)
            {
                user.ConstructionData.TroopsQueueCountLimit.TryGetValue((int)this._groupId, out limitationValue);
            }

            var troopsOrder = user.Troops.Factory.GetFirstOrder(this._groupId);

            // Если тренировка юнита не происходит на текущий момент,                             
            //         // мы просто отображаем максимальное кол-во юнитов, которые могут быть обучены,  
            //         // в противном случае мы отображаем kоличество из лимита, которым мы можем владеть, 
            //         // за вычетом количества, уже выстроенного в тренировочной очереди.
            this.AvailableCount.Set(limitationValue - (troopsOrder == null ? 0 : troopsOrder.TotalCount));
        }
    }
}
