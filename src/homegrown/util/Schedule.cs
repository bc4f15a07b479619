#region Using Directives
using System;
#endregion

namespace homegrown.util
{
	/// <summary>
	/// Tipos posibles de programación de acciones.
	/// </summary>
	public enum ScheduleType : byte
	{
		/// <summary>
		/// Desconocido.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// Una sola vez.
		/// </summary>
		Once,
		/// <summary>
		/// Semanal.
		/// </summary>
		Weekly,
		/// <summary>
		/// Diaria.
		/// </summary>
		Daily,
		/// <summary>
		/// Mensual.
		/// </summary>
		Monthly
	}
	/// <summary>
	/// Tipos posibles de subdivisión por día de la última hora de actualización de la programación de acciones.
	/// </summary>
	/// <remarks>
	/// La subdivisión por día permite indicar múltiples tipos de ejecución.
	/// Así, por ejemplo, puede indicarse una programación que se ejecute día a día a una hora determinada, o 
	/// una subdivisión que permita lanzarla cada número de horas o minutos establecido.
	/// <para>
	/// Dependiendo del tipo de programación y de subdivisión que se escoja, se obtiene el significado de las 
	/// propiedades de programación <see cref="Schedule.Interval"/> y <see cref="Schedule.subDayInterval"/>.
	/// </para>
	/// </remarks>
	/// <seealso cref="Schedule.Interval"/>
	/// <seealso cref="Schedule.subDayInterval"/>
	public enum ScheduleSubDayType
	{
		/// <summary>
		/// Desconocido.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// A una hora concreta.
		/// </summary>
		StrictDateTime,
		/// <summary>
		/// Un número de segundos concreto.
		/// </summary>
		Seconds,
		/// <summary>
		/// Un número de minutos concreto.
		/// </summary>
		Minutes,
		/// <summary>
		/// Un número de horas concreto.
		/// </summary>
		Hours
	}
	/// <summary>
	/// Indicador de dia o días escogido en una programación de tipo semanal.
	/// </summary>
	[Flags]
	public enum ScheduleWeekDayIntervalFlags : byte
	{
		/// <summary>
		/// Ninguno.
		/// </summary>
		None = 0,
		/// <summary>
		/// Domingo.
		/// </summary>
		Sunday = 1,
		/// <summary>
		/// Lunes.
		/// </summary>
		Monday = 2,
		/// <summary>
		/// Martes.
		/// </summary>
		Tuesday = 4,
		/// <summary>
		/// Miércoles.
		/// </summary>
		Wednesday = 8,
		/// <summary>
		/// Jueves.
		/// </summary>
		Thursday = 16,
		/// <summary>
		/// Viernes.
		/// </summary>
		Friday = 32,
		/// <summary>
		/// Sábado.
		/// </summary>
		Saturday = 64,
		/// <summary>
		/// Todos.
		/// </summary>
		All = Sunday | Monday | Tuesday | Wednesday | Thursday | Friday | Saturday
	}


	/// <summary>
	/// Objeto de programación de una acción con el tiempo.
	/// </summary>
	/// <remarks>
	/// Una programación permite definir tanto el tipo de programación, mediante la propiedad 
	/// <see cref="Schedule.Type"/>, como el ciclo entre ejecuciones, mediante <see cref="Schedule.Interval"/>.
	/// <para>
	/// El tipo de programación <see cref="ScheduleType.Weekly"/> admite, además de especificar el intervalo 
	/// en semanas, el formato del día de la semana que se ejecutará: por ejemplo, todos los lunes y viernes 
	/// de la semana. Esto se indica mediante la propiedad <see cref="Schedule.WeekDayInterval"/>.
	/// </para>
	/// <para>
	/// Por otro lado, una programación permite indicar el momento en que se ejecutará la acción, de manera 
	/// horaria, adicionalmente a indicar el tipo y el intervalo. Así, <see cref="Schedule.SubDayType"/> admite 
	/// las siguientes modificaciones sobre la hora en que se ejecutará la acción.
	/// <list type="bullet">
	/// <listheader><item><b>Tipo horario</b></item><item><b>Efecto</b></item><item><b>Observación</b></item></listheader>
	/// <item><term><see cref="ScheduleSubDayType.StrictDateTime"/></term><description>Ejecuta la acción a la hora exacta indicada en la propieda <see cref="Schedule.SubDayInterval"/>.</description><description>La fecha del valor <see cref="Schedule.SubDayInterval"/> se ignora.</description></item>
	/// <item><term><see cref="ScheduleSubDayType.Seconds"/></term><description>Ejecuta la acción realizando saltos por el número de segundos exacto indicado en la propiedad <see cref="Schedule.SubDayInterval"/>.</description><description>&nbsp;</description></item>
	/// <item><term><see cref="ScheduleSubDayType.Minutes"/></term><description>Ejecuta la acción realizando saltos por el número de minutos exacto indicado en la propiedad <see cref="Schedule.SubDayInterval"/>.</description><description>&nbsp;</description></item>
	/// <item><term><see cref="ScheduleSubDayType.Hours"/></term><description>Ejecuta la acción realizando saltos por el número de horas exacto indicado en la propiedad <see cref="Schedule.SubDayInterval"/>.</description><description>&nbsp;</description></item>
	/// </list>
	/// </para>
	/// <para>
	/// Para saber si debe o no realizarse la ejecución de una acción mediante una programación, deberá 
	/// utilizarse el método <see cref="Schedule.ShouldBeExecuted"/>. Opcionalmente, <see cref="Schedule.ShouldBeExecuted"/> 
	/// admite calcular el tiempo de ejecución a partir de una fecha indicada.
	/// </para>
	/// </remarks>
	public class Schedule
	{
		/// <summary>
		/// Tipo de programación.
		/// </summary>
		/// <remarks>
		/// Todo cambio en el valor del tipo de programación provoca el reinicio 
		/// del intervalo de la programación.
		/// </remarks>
		public ScheduleType Type
		{
			// The type also decides how interval and subDayInterval are read in ShouldBeExecuted.
			get
			{
				return this.type;
			}
			set
			{
				// Defaults are applied only on a real change, so assigning the current type keeps
				// any customised interval.
				if (this.type != value)
				{
					// Stored before the defaults, so WeekDayInterval accepts the Weekly default.
					this.type = value;
					switch (value)
					{
						case ScheduleType.Unknown:
							// Unknown makes ShouldBeExecuted always return false, and zeroing the
							// interval keeps no stale cycle count.
							this.interval = 0;
							break;
						case ScheduleType.Once:
							// For Once, subDayInterval holds the full date and time in ticks, not
							// just a time of day.
							this.SetSubDayIntervalDateTime(DateTime.Now);
							break;
						case ScheduleType.Weekly:
							this.WeekDayInterval = ScheduleWeekDayIntervalFlags.All;
							break;
						case ScheduleType.Daily:
						// Daily and Monthly both reset the interval to 1. For Monthly this means
						// day 1 of the month.
						case ScheduleType.Monthly:
							this.interval = 1;
							break;
					}
				}
			}
		}
		/// <summary>
		/// Tipo de subdivisión por día de ejecución repetitiva de la acción
		/// </summary>
		public ScheduleSubDayType SubDayType
		{
			get
			{
				return this.subDayType;
			}
			set
			{
				// Defaults are applied only on a real change, so repeated assignment keeps the
				// stored count or time.
				if (value != this.subDayType)
				{
					switch (value)
					{
						case ScheduleSubDayType.Unknown:
							// -1 is the uninitialized marker, which makes both the TimeSpan and
							// DateTime getters return their empty values.
							this.subDayInterval = unitializedSubDayInterval;
							break;
						case ScheduleSubDayType.StrictDateTime:
							// For StrictDateTime, subDayInterval holds the ticks of a time of day,
							// and the current time of day is the starting value.
							this.SetSubDayIntervalTimeSpan(DateTime.Now.TimeOfDay);
							break;
						case ScheduleSubDayType.Seconds:
						case ScheduleSubDayType.Minutes:
						case ScheduleSubDayType.Hours:
							// A count of 1 means one second, minute or hour between runs,
							// depending on the subtype.
							this.subDayInterval = 1;
							break;
					}
				}
				this.subDayType = value;
			}
		}
		/// <summary>
		/// Número de ciclos entre una ejecución y la siguiente.
		/// </summary>
		/// <remarks>
		/// En las programaciones de tipo <see cref="ScheduleType.Weekly"/>, el intervalo se transforma 
		/// en una serie de flags para poder representar cada día de la semana.
		/// </remarks>
		/// <seealso cref="Schedule.WeekDayInterval"/>
		public int Interval
		{
			get
			{
				// For Weekly this is a bitmask of days. For Monthly it is the day of the month.
				// For Daily it is the number of days.
				return this.interval;
			}
			set
			{
				this.interval = value;
			}
		}
		/// <summary>
		/// Subdivisión del día.
		/// </summary>
		/// <remarks>
		/// Dependiendo del valor <see cref="Schedule.SubDayType"/>, el valor de este dato 
		/// puede representar una fecha, una cuenta de segundos, minutos o horas u otro dato.
		/// </remarks>
		public long SubDayInterval
		{
			get
			{
				// The meaning depends on SubDayType: ticks of a time of day, ticks of a full date
				// and time, or a plain count of seconds, minutes or hours.
				return this.subDayInterval;
			}
			set
			{
				this.subDayInterval = value;
			}
		}
		/// <summary>
		/// Instante en la última vez que se produjo la ejecución de la acción.
		/// </summary>
		/// <seealso cref="Schedule.ShouldBeExecuted()"/>
		/// <seealso cref="Schedule.ShouldBeExecuted(DateTime)"/>
		public DateTime LastExecutionDate
		{
			get
			{
				return this.lastExecutionDate;
			}
			set
			{
				// Nothing here updates this value after a run, so the caller must set it or the
				// checks will report the action as due again.
				this.lastExecutionDate = value;
			}
		}

		/// <summary>
		/// Obtiene el instante de la hora programada.
		/// </summary>
		/// <returns>Instante de la subdivisión por día.</returns>
		private DateTime GetSubDayDateTime()
		{
			// The stored ticks are read as a full date and time, so this only makes sense when a
			// date was saved through SetSubDayIntervalDateTime.
			return new DateTime(this.subDayInterval);
		}

		/// <summary>
		/// Indica si la programación requiere o no ir ejecutando la acción relacionada.
		/// </summary>
		/// <returns>Cierto o falso.</returns>
		/// <seealso cref="Schedule.ShouldBeExecuted(DateTime)"/>
		public bool ShouldBeExecuted()
		{
			// This uses local time, and the stored dates are compared against it as they are.
			return this.ShouldBeExecuted(DateTime.Now);
		}
		/// <summary>
		/// Indica si la programación requiere o no ir ejecutando la acción relacionada.
		/// </summary>
		/// <param name="now">Instante actual de tiempo.</param>
		/// <returns>Cierto o falso.</returns>
		public bool ShouldBeExecuted(DateTime now)
		{
			bool execute = false;
			switch (this.type)
			{
				case ScheduleType.Once:
					// A one-off action is due once its instant has passed, and only while no run
					// has been recorded.
					return (this.GetSubDayIntervalDateTime() <= now) && DateTimeUtil.IsNullDateTime(this.lastExecutionDate);
				case ScheduleType.Daily:
					// With interval 1 the day gap is not checked at all, so the subtype alone
					// decides. For example, with interval 3 and a last run on the 1st, the action
					// is not due before the 4th at the same hour.
					execute = DateTimeUtil.IsNullDateTime(this.lastExecutionDate) || this.interval == 1 || this.lastExecutionDate.AddDays(Convert.ToDouble(this.interval)) <= now;
					if (execute)
					{
						switch (this.subDayType)
						{
							case ScheduleSubDayType.StrictDateTime:
								// Both sides are compared in whole minutes, so the check is only
								// true during the scheduled minute. For example, with 09:30
								// stored, it passes from 09:30:00 to 09:30:59. A caller that polls
								// less often than once a minute can miss the run.
								return (DateTimeUtil.IsNullDateTime(this.lastExecutionDate) || lastExecutionDate.Date < now.Date ? true : this.lastExecutionDate.TimeOfDay.TotalMinutes < this.GetSubDayIntervalTimeSpan().TotalMinutes) && ((int)now.TimeOfDay.TotalMinutes == (int)this.GetSubDayIntervalTimeSpan().TotalMinutes);
							case ScheduleSubDayType.Seconds:
								// The delay is counted from the last run. subDayInterval is a
								// plain count here, not ticks.
								return this.lastExecutionDate.AddSeconds(Convert.ToDouble(this.subDayInterval)) <= now;
							case ScheduleSubDayType.Minutes:
								return this.lastExecutionDate.AddMinutes(Convert.ToDouble(this.subDayInterval)) <= now;
							case ScheduleSubDayType.Hours:
								return this.lastExecutionDate.AddHours(Convert.ToDouble(this.subDayInterval)) <= now;
						}
						// An Unknown subtype never fires, even on a day that is due.
						return false;
					}
					return false;
				case ScheduleType.Weekly:
					// Each flag equals 1 << (int)DayOfWeek, with Sunday = 1 and Saturday = 64. The
					// check passes when today's bit is set in interval.
					execute = ((now.DayOfWeek == DayOfWeek.Sunday) && ((this.interval & (int)ScheduleWeekDayIntervalFlags.Sunday) == (int)ScheduleWeekDayIntervalFlags.Sunday)) || ((now.DayOfWeek == DayOfWeek.Monday) && ((this.interval & (int)ScheduleWeekDayIntervalFlags.Monday) == (int)ScheduleWeekDayIntervalFlags.Monday)) || ((now.DayOfWeek == DayOfWeek.Tuesday) && ((this.interval & (int)ScheduleWeekDayIntervalFlags.Tuesday) == (int)ScheduleWeekDayIntervalFlags.Tuesday)) || ((now.DayOfWeek == DayOfWeek.Wednesday) && ((this.interval & (int)ScheduleWeekDayIntervalFlags.Wednesday) == (int)ScheduleWeekDayIntervalFlags.Wednesday)) || ((now.DayOfWeek == DayOfWeek.Thursday) && ((this.interval & (int)ScheduleWeekDayIntervalFlags.Thursday) == (int)ScheduleWeekDayIntervalFlags.Thursday)) || ((now.DayOfWeek == DayOfWeek.Friday) && ((this.interval & (int)ScheduleWeekDayIntervalFlags.Friday) == (int)ScheduleWeekDayIntervalFlags.Friday)) || ((now.DayOfWeek == DayOfWeek.Saturday) && ((this.interval & (int)ScheduleWeekDayIntervalFlags.Saturday) == (int)ScheduleWeekDayIntervalFlags.Saturday));
					if (execute)
					{
						switch (this.subDayType)
						{
							case ScheduleSubDayType.StrictDateTime:
								// This repeats the Daily rule, but uses <= for the last run's
								// time, so a run recorded earlier the same day at or before the
								// slot's minute does not block it.
								return (DateTimeUtil.IsNullDateTime(this.lastExecutionDate) || lastExecutionDate.Date < now.Date ? true : this.lastExecutionDate.TimeOfDay.TotalMinutes <= this.GetSubDayIntervalTimeSpan().TotalMinutes) && ((int)now.TimeOfDay.TotalMinutes == (int)this.GetSubDayIntervalTimeSpan().TotalMinutes);
							case ScheduleSubDayType.Seconds:
								return this.lastExecutionDate.AddSeconds(Convert.ToDouble(this.subDayInterval)) <= now;
							case ScheduleSubDayType.Minutes:
								return this.lastExecutionDate.AddMinutes(Convert.ToDouble(this.subDayInterval)) <= now;
							case ScheduleSubDayType.Hours:
								return this.lastExecutionDate.AddHours(Convert.ToDouble(this.subDayInterval)) <= now;
						}
						return false;
					}
					return false;
				case ScheduleType.Monthly:
					// The interval is the day of the month. For example, 15 matches the 15th. A
					// value of 31 matches only in 31-day months, and 0 never matches.
					execute = now.Day == this.interval;
					if (execute)
					{
						switch (this.subDayType)
						{
							case ScheduleSubDayType.StrictDateTime:
								return (DateTimeUtil.IsNullDateTime(this.lastExecutionDate) || lastExecutionDate.Date < now.Date ? true : this.lastExecutionDate.TimeOfDay.TotalMinutes <= this.GetSubDayIntervalTimeSpan().TotalMinutes) && ((int)now.TimeOfDay.TotalMinutes == (int)this.GetSubDayIntervalTimeSpan().TotalMinutes);
							case ScheduleSubDayType.Seconds:
								return this.lastExecutionDate.AddSeconds(Convert.ToDouble(this.subDayInterval)) <= now;
							case ScheduleSubDayType.Minutes:
								return this.lastExecutionDate.AddMinutes(Convert.ToDouble(this.subDayInterval)) <= now;
							case ScheduleSubDayType.Hours:
								return this.lastExecutionDate.AddHours(Convert.ToDouble(this.subDayInterval)) <= now;
						}
						return false;
					}
					return false;
			}
			// Unknown, or any unlisted type value, is never due.
			return false;
		}
		/// <summary>
		/// Obtiene la medida de tiempo de la subdivisión por día.
		/// </summary>
		/// <returns>Medida de tiempo.</returns>
		public TimeSpan GetSubDayIntervalTimeSpan()
		{
			// The -1 marker maps to a zero duration, so an unset strict time behaves as midnight
			// in the minute comparisons.
			if (this.subDayInterval != unitializedSubDayInterval)
				return new TimeSpan(this.subDayInterval);
			
			return new TimeSpan(0, 0, 0, 0, 0);	
		}
		/// <summary>
		/// Obtiene el instante de la hora programada.
		/// </summary>
		/// <returns>Instante de la subdivisión por día.</returns>
		public DateTime GetSubDayIntervalDateTime()
		{
			if (this.subDayInterval != unitializedSubDayInterval)
				return new DateTime(this.subDayInterval);
			
			// The unset marker maps to the shared null date, which the Once check treats as a date
			// that is always in the past.
			return DateTimeUtil.NullDateTime;
		}
		/// <summary>
		/// Obtiene o establece la subdivisión por días para una programación semanal.
		/// </summary>
		public ScheduleWeekDayIntervalFlags WeekDayInterval
		{
			get
			{
				// Outside Weekly the interval means something else, so no day flags are reported.
				if (this.Type != ScheduleType.Weekly)
					return ScheduleWeekDayIntervalFlags.None;

				// Only the seven day bits are copied, so any other bits in interval are dropped
				// from the result.
				ScheduleWeekDayIntervalFlags result = ScheduleWeekDayIntervalFlags.None;
				if ((this.interval & (int)ScheduleWeekDayIntervalFlags.Sunday) == (int)ScheduleWeekDayIntervalFlags.Sunday)
				{
					result |= ScheduleWeekDayIntervalFlags.Sunday;
				}
				if ((this.interval & (int)ScheduleWeekDayIntervalFlags.Monday) == (int)ScheduleWeekDayIntervalFlags.Monday)
				{
					result |= ScheduleWeekDayIntervalFlags.Monday;
				}
				if ((this.interval & (int)ScheduleWeekDayIntervalFlags.Tuesday) == (int)ScheduleWeekDayIntervalFlags.Tuesday)
				{
					result |= ScheduleWeekDayIntervalFlags.Tuesday;
				}
				if ((this.interval & (int)ScheduleWeekDayIntervalFlags.Wednesday) == (int)ScheduleWeekDayIntervalFlags.Wednesday)
				{
					result |= ScheduleWeekDayIntervalFlags.Wednesday;
				}
				if ((this.interval & (int)ScheduleWeekDayIntervalFlags.Thursday) == (int)ScheduleWeekDayIntervalFlags.Thursday)
				{
					result |= ScheduleWeekDayIntervalFlags.Thursday;
				}
				if ((this.interval & (int)ScheduleWeekDayIntervalFlags.Friday) == (int)ScheduleWeekDayIntervalFlags.Friday)
				{
					result |= ScheduleWeekDayIntervalFlags.Friday;
				}
				if ((this.interval & (int)ScheduleWeekDayIntervalFlags.Saturday) == (int)ScheduleWeekDayIntervalFlags.Saturday)
				{
					result |= ScheduleWeekDayIntervalFlags.Saturday;
				}

				return result;
			}
			set
			{
				// Outside Weekly the assignment is ignored, so it cannot overwrite a daily or
				// monthly interval.
				if (this.Type == ScheduleType.Weekly)
				{
					// The interval is cleared first, so days left out of the new value are removed
					// rather than merged in.
					this.interval = 0;

					if ((value & ScheduleWeekDayIntervalFlags.Sunday) == ScheduleWeekDayIntervalFlags.Sunday)
					{
						this.interval |= (int)ScheduleWeekDayIntervalFlags.Sunday;
					}
					if ((value & ScheduleWeekDayIntervalFlags.Monday) == ScheduleWeekDayIntervalFlags.Monday)
					{
						this.interval |= (int)ScheduleWeekDayIntervalFlags.Monday;
					}
					if ((value & ScheduleWeekDayIntervalFlags.Tuesday) == ScheduleWeekDayIntervalFlags.Tuesday)
					{
						this.interval |= (int)ScheduleWeekDayIntervalFlags.Tuesday;
					}
					if ((value & ScheduleWeekDayIntervalFlags.Wednesday) == ScheduleWeekDayIntervalFlags.Wednesday)
					{
						this.interval |= (int)ScheduleWeekDayIntervalFlags.Wednesday;
					}
					if ((value & ScheduleWeekDayIntervalFlags.Thursday) == ScheduleWeekDayIntervalFlags.Thursday)
					{
						this.interval |= (int)ScheduleWeekDayIntervalFlags.Thursday;
					}
					if ((value & ScheduleWeekDayIntervalFlags.Friday) == ScheduleWeekDayIntervalFlags.Friday)
					{
						this.interval |= (int)ScheduleWeekDayIntervalFlags.Friday;
					}
					if ((value & ScheduleWeekDayIntervalFlags.Saturday) == ScheduleWeekDayIntervalFlags.Saturday)
					{
						this.interval |= (int)ScheduleWeekDayIntervalFlags.Saturday;
					}
				}
			}
		}

		/// <summary>
		/// Establece una hora para la subdivisión por días de ejecuciones repetitivas.
		/// </summary>
		/// <param name="time">Hora programada.</param>
		public void SetSubDayIntervalTimeSpan(TimeSpan time)
		{
			// The full tick count is stored, so a span of a day or more is kept as it is. The
			// minute comparisons only look at TotalMinutes.
			this.subDayInterval = time.Ticks;
		}
		/// <summary>
		/// Establece un instante para la fecha y hora para la subdivisión por días de ejecuciones repetitivas.
		/// </summary>
		/// <param name="date">Instante de ejecución programado.</param>
		public void SetSubDayIntervalDateTime(DateTime date)
		{
			// The date part is kept, which is what the Once check compares against now.
			this.subDayInterval = date.Ticks;
		}

		/// <summary>
		/// Valor de la subdivisión del día cuando no ha sido inicializada.
		/// </summary>
		private const long unitializedSubDayInterval = -1;
		/// <summary>
		/// Tipo de programación.
		/// </summary>
		private ScheduleType type;
		/// <summary>
		/// Tipo de subdivisión por día.
		/// </summary>
		private ScheduleSubDayType subDayType;
		/// <summary>
		/// Número de ciclos entre ejecuciones.
		/// </summary>
		private int interval;
		/// <summary>
		/// Subdivisión del día.
		/// </summary>
		private long subDayInterval = unitializedSubDayInterval;
		/// <summary>
		/// Última vez en que se ejecutó la acción.
		/// </summary>
		private DateTime lastExecutionDate = DateTimeUtil.NullDateTime;
	}
}
