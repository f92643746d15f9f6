/*
 * Subscribes through reflection to the attached view's event named EventName and turns each raise
 * into a Command call. It subscribes on attach, or when EventName changes while attached, and
 * unsubscribes on detach or before subscribing again, so each behavior registers at most one
 * handler.
 */
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace CyveTix.App.Controls.Behaviors
{
    /// <summary>
    /// Runs Command when the attached view raises the event named EventName (for example an
    /// entry's Unfocused). The parameter is CommandParameter when set, else the event's arguments,
    /// passed through Converter when one is given.
    /// </summary>
    public class EventToCommandBehavior : BehaviorBase<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null, propertyChanged: OnEventNameChanged);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        public static readonly BindableProperty ConverterProperty =
            BindableProperty.Create(nameof(Converter), typeof(IValueConverter), typeof(EventToCommandBehavior));

        /// <summary>
        /// The delegate is kept so that the exact instance that was added can be removed again.
        /// </summary>
        private Delegate _eventHandler;
        private EventInfo _eventInfo;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public IValueConverter Converter
        {
            get => (IValueConverter)GetValue(ConverterProperty);
            set => SetValue(ConverterProperty, value);
        }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            // Runs after the base call; RegisterEvent subscribes only if AssociatedObject is
            // non-null by then.
            RegisterEvent(EventName);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Runs before the base call, because DeregisterEvent removes the handler only while
            // AssociatedObject is non-null.
            DeregisterEvent();
            base.OnDetachingFrom(bindable);
        }

        private void RegisterEvent(string name)
        {
            if (string.IsNullOrWhiteSpace(name) || AssociatedObject == null)
            {
                return;
            }

            // GetRuntimeEvent also finds public events declared on base types. A name the view
            // lacks throws, so a misspelled EventName fails when the behavior is attached.
            _eventInfo = AssociatedObject.GetType().GetRuntimeEvent(name)
                ?? throw new ArgumentException($"EventToCommandBehavior: {AssociatedObject.GetType().Name} has no event '{name}'.");
            // The method is found by its name alone, so adding an overload of OnEvent would make
            // this lookup ambiguous.
            var method = typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            // OnEvent takes two object parameters, so by delegate variance it binds to any handler
            // type whose two arguments are reference types, such as EventHandler<FocusEventArgs>.
            // A value-type argument makes CreateDelegate throw.
            _eventHandler = method.CreateDelegate(_eventInfo.EventHandlerType, this);
            _eventInfo.AddEventHandler(AssociatedObject, _eventHandler);
        }

        private void DeregisterEvent()
        {
            if (_eventInfo != null && _eventHandler != null && AssociatedObject != null)
            {
                _eventInfo.RemoveEventHandler(AssociatedObject, _eventHandler);
            }
            // Both fields are cleared even when nothing was removed, so a later RegisterEvent
            // starts fresh.
            _eventInfo = null;
            _eventHandler = null;
        }

        private void OnEvent(object sender, object eventArgs)
        {
            if (Command == null)
            {
                return;
            }

            object parameter;
            // CommandParameter takes precedence over Converter: when both are set, the converter
            // is never called. For example, if only Converter is set, the event's arguments are
            // converted with a null parameter and culture, and the result is passed on.
            if (CommandParameter != null)
            {
                parameter = CommandParameter;
            }
            else if (Converter != null)
            {
                parameter = Converter.Convert(eventArgs, typeof(object), null, null);
            }
            else
            {
                parameter = eventArgs;
            }

            if (Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }

        private static void OnEventNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = (EventToCommandBehavior)bindable;
            // Before attachment nothing is subscribed, and OnAttachedTo later reads the current
            // EventName. After attachment, a null or blank new name leaves no handler at all.
            if (behavior.AssociatedObject == null)
            {
                return;
            }

            behavior.DeregisterEvent();
            behavior.RegisterEvent((string)newValue);
        }
    }
}
