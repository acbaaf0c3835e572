using System;

namespace BradaVan;

/// <summary>
/// A localized message.
/// </summary>
public class LocalizedMessage : ObservableValue<string?>, IObserver<object?>
{
	private I18nManager? i18n;
	private readonly string message;
	private readonly object[] format;

	/// <summary>
	/// Gets or sets the <see cref="I18nManager" /> instance to refer to, or <c>null</c> to simply return the message id.
	/// </summary>
	protected I18nManager? I18n {
		get => this.i18n;
		set {
			lock(this.observerLock) {
				bool hasObservers = this.HasObservers;

				// The Reload handler is attached only while there are observers, so unobserved
				// messages are not held alive by the manager.
				if(this.i18n != null && hasObservers)
					this.i18n.Reload -= OnI18nReloaded;

				this.i18n = value;
				// Localized at once, so Value is correct even before any reload.
				this.Value = value?.Localize(this.message, this.format) ?? this.message;
				
				if(this.i18n != null && hasObservers)
					this.i18n.Reload += OnI18nReloaded;
			}
		}
	}

	/// <summary>
	/// Creates a new localized message that simply returns the message itself when localized.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <param name="format">The format arguments.</param>
	public LocalizedMessage(string message, params object[] format) : this(null, message, format) { }

	/// <summary>
	/// Creates a new localized message.
	/// </summary>
	/// <param name="i18n">The <see cref="I18nManager" /> instance to use, or <c>null</c> to simply return the message id.</param>
	/// <param name="message">The message.</param>
	/// <param name="format">The format arguments.</param>
	public LocalizedMessage(I18nManager? i18n, string message, params object[] format) : this(null, i18n, message, format) { }

	/// <summary>
	/// Creates a new localized message that updates its localization instance to the given manager observer.
	/// </summary>
	/// <param name="managerObserver">The observable of the <see cref="I18nManager" /> instance.</param>
	/// <param name="i18n">The <see cref="I18nManager" /> instance to use, or <c>null</c> to simply return the message id.</param>
	/// <param name="message">The message.</param>
	/// <param name="format">The format arguments.</param>
	public LocalizedMessage(IObservable<object?>? managerObserver, I18nManager? i18n, string message, params object[] format) : base(message) {
		this.message = message;
		this.format = format;
		this.I18n = i18n;

		// Each manager pushed by this observable replaces the current one through OnNext; a value
		// that is not an I18nManager sets it to null.
		managerObserver?.Subscribe(this);
	}


	/// <summary>
	/// Gets the localized message.
	/// </summary>
	public override string ToString() => this.Value!;

	/// <inheritdoc />
	protected override void OnHasObserversChanged() {
		base.OnHasObserversChanged();
		if(I18n == null) return;

		if(HasObservers)
			I18n.Reload += this.OnI18nReloaded;
		else
			I18n.Reload -= this.OnI18nReloaded;
	}

	private void OnI18nReloaded(I18nManager i18n) => this.Value = i18n.Localize(this.message, this.format);

	// -- Observer implementation --
	public void OnNext(object? value) => I18n = value as I18nManager;
	public void OnCompleted() { }
	public void OnError(Exception error) { }
}
