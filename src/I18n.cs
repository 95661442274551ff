/*
 * Picks the launcher's display language once and turns Portuguese source strings into the chosen
 * language. The first time any static member is touched, the static constructor reads an optional
 * `lang=` setting from launcher.ini next to the executable. If that is missing or empty, it uses
 * the operating system's UI language code instead. It maps the code to a column index through
 * Codes, falling back to English, and stores it in Lang. T then uses that index to pick a column
 * from the translation table D, whose rows are keyed by the Portuguese text itself, so callers
 * write Portuguese literals and get back the translated string, or the literal unchanged when no
 * row matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

/// Idioma do launcher. Chaves = os próprios textos em português (assim o que falta numa
/// tradução aparece em português). Os demais idiomas ficam na tabela D, coluna a coluna,
/// na mesma ordem de Codes.
internal static class I18n {
    /// <summary>
    /// The order of this array is a contract shared by the other members. Each index is a column in
    /// every D row, it is the value kept in Lang, and it is the position of the matching entry in
    /// Names. Index 0 must stay Portuguese, because T skips the lookup for it. Index 1 is the
    /// fallback the static constructor picks for unknown codes, which is English here. Adding or
    /// moving a code means adding or moving the same column in all D rows and in Names, or T will
    /// return text from the wrong language. Entries are compared exactly against the ini value and
    /// the OS two-letter code, so they must stay lowercase two-letter codes.
    /// </summary>
    public static readonly string[] Codes = {"pt", "en", "es", "fr", "de", "it"};
    /// <summary>
    /// Display names parallel to Codes by index, each written in its own language, so Names[Lang]
    /// is the label of the current language. It must keep the same length and order as Codes (six
    /// entries); a name placed at the wrong index would label the wrong language.
    /// </summary>
    public static readonly string[] Names = {"Português (Brasil)", "English", "Español",
                                             "Français", "Deutsch", "Italiano"};
    /// <summary>
    /// Only the static constructor assigns it in the shown code, always to a value from 0 to 5.
    /// Because it is a public, non-readonly field, other code can also assign it. T reads it on
    /// every call, so a new value affects later lookups but not strings already fetched. Values
    /// above 5 would index past the end of the six-entry rows in T; 0 and negative values make T
    /// return its argument unchanged.
    /// </summary>
    public static int Lang; // índice em Codes

    // chave (texto em português) -> traduções, na mesma ordem de Codes
    private static readonly Dictionary<string, string[]> D = new Dictionary<string, string[]> {
    /* ------------------------------------------------------------- Geral */
    {"(padrão)", new string[]{"(padrão)", "(default)", "(predeterminado)", "(par défaut)", "(Standard)", "(predefinito)"}},
    {"16:9 - nativo (recomendado)", new string[]{"16:9 - nativo (recomendado)", "16:9 - native (recommended)", "16:9 - nativo (recomendado)", "16:9 - natif (recommandé)", "16:9 - nativ (empfohlen)", "16:9 - nativo (consigliato)"}},
    {"4:3 - iPad (corta as laterais)", new string[]{"4:3 - iPad (corta as laterais)", "4:3 - iPad (crops the sides)", "4:3 - iPad (recorta los lados)", "4:3 - iPad (coupe les côtés)", "4:3 - iPad (schneidet die Seiten ab)", "4:3 - iPad (taglia i lati)"}},
    {"Automática (% da tela)", new string[]{"Automática (% da tela)", "Automatic (% of screen)", "Automática (% de la pantalla)", "Automatique (% de l'écran)", "Automatisch (% des Bildschirms)", "Automatica (% dello schermo)"}},
    {"Personalizada...", new string[]{"Personalizada...", "Custom...", "Personalizada...", "Personnalisée...", "Benutzerdefiniert...", "Personalizzata..."}},
    {"Mover para cima", new string[]{"Mover para cima", "Move up", "Mover hacia arriba", "Avancer", "Nach oben bewegen", "Muovi su"}},
    {"Mover para baixo", new string[]{"Mover para baixo", "Move down", "Mover hacia abajo", "Reculer", "Nach unten bewegen", "Muovi giù"}},
    {"Mover para a esquerda", new string[]{"Mover para a esquerda", "Move left", "Mover a la izquierda", "Aller à gauche", "Nach links bewegen", "Muovi a sinistra"}},
    {"Mover para a direita", new string[]{"Mover para a direita", "Move right", "Mover a la derecha", "Aller à droite", "Nach rechts bewegen", "Muovi a destra"}},
    {"Atirar / mirar (segurar)", new string[]{"Atirar / mirar (segurar)", "Fire / aim (hold)", "Disparar / apuntar (mantener)", "Tirer / viser (maintenir)", "Schießen / zielen (halten)", "Spara / mira (tieni premuto)"}},
    {"Próxima arma", new string[]{"Próxima arma", "Next weapon", "Arma siguiente", "Arme suivante", "Nächste Waffe", "Arma successiva"}},
    {"Arma anterior", new string[]{"Arma anterior", "Previous weapon", "Arma anterior", "Arme précédente", "Vorherige Waffe", "Arma precedente"}},
    {"Recarregar", new string[]{"Recarregar", "Reload", "Recargar", "Recharger", "Nachladen", "Ricarica"}},
    {"Usar / interagir", new string[]{"Usar / interagir", "Use / interact", "Usar / interactuar", "Utiliser / interagir", "Benutzen / interagieren", "Usa / interagisci"}},
    {"Poder especial", new string[]{"Poder especial", "Special power", "Poder especial", "Pouvoir spécial", "Spezialkraft", "Potere speciale"}},
    {"Voltar / cancelar", new string[]{"Voltar / cancelar", "Back / cancel", "Volver / cancelar", "Retour / annuler", "Zurück / abbrechen", "Indietro / annulla"}},
    {"Pausa", new string[]{"Pausa", "Pause", "Pausa", "Pause", "Pause", "Pausa"}},
    {"Resetar câmera", new string[]{"Resetar câmera", "Reset camera", "Reiniciar cámara", "Réinitialiser la caméra", "Kamera zurücksetzen", "Reimposta camera"}},
    {"Mouse: mira / menu (alternar)", new string[]{"Mouse: mira / menu (alternar)", "Mouse: aim / menu (toggle)", "Ratón: apuntar / menú (alternar)", "Souris : viser / menu (basculer)", "Maus: Zielen / Menü (umschalten)", "Mouse: mira / menu (alterna)"}},

    {"Xenowerk - Launcher", new string[]{"Xenowerk - Launcher", "Xenowerk - Launcher", "Xenowerk - Launcher", "Xenowerk - Launcher", "Xenowerk - Launcher", "Xenowerk - Launcher"}},
    {"Jogo", new string[]{"Jogo", "Game", "Juego", "Jeu", "Spiel", "Gioco"}},
    {"Avançado", new string[]{"Avançado", "Advanced", "Avanzado", "Avancé", "Erweitert", "Avanzate"}},
    {"Controles", new string[]{"Controles", "Controls", "Controles", "Commandes", "Steuerung", "Controlli"}},
    {"Pasta...", new string[]{"Pasta...", "Folder...", "Carpeta...", "Dossier...", "Ordner...", "Cartella..."}},
    {"Importar IPA...", new string[]{"Importar IPA...", "Import IPA...", "Importar IPA...", "Importer l'IPA...", "IPA importieren...", "Importa IPA..."}},
    {"Selecione a pasta Xenowerk.app", new string[]{"Selecione a pasta Xenowerk.app", "Select the Xenowerk.app folder", "Seleccione la carpeta Xenowerk.app", "Sélectionnez le dossier Xenowerk.app", "Wählen Sie den Ordner Xenowerk.app", "Seleziona la cartella Xenowerk.app"}},
    {"Perfil", new string[]{"Perfil", "Profile", "Perfil", "Profil", "Profil", "Profilo"}},
    {"Perfil:", new string[]{"Perfil:", "Profile:", "Perfil:", "Profil :", "Profil:", "Profilo:"}},
    {"Novo perfil...", new string[]{"Novo perfil...", "New profile...", "Nuevo perfil...", "Nouveau profil...", "Neues Profil...", "Nuovo profilo..."}},
    {"Mostrar o nome do perfil no jogo", new string[]{"Mostrar o nome do perfil no jogo", "Show the profile name in the game", "Mostrar el nombre del perfil en el juego", "Afficher le nom du profil dans le jeu", "Profilnamen im Spiel anzeigen", "Mostra il nome del profilo nel gioco"}},
    {"O nome substitui \"Jogador\" no menu (até ", new string[]{"O nome substitui \"Jogador\" no menu (até ", "The name replaces \"Player\" in the menu (up to ", "El nombre sustituye a \"Jogador\" en el menú (hasta ", "Le nom remplace \"Jogador\" dans le menu (jusqu'à ", "Der Name ersetzt \"Jogador\" im Menü (bis zu ", "Il nome sostituisce \"Jogador\" nel menu (fino a "}},
    {" caracteres).\nCada perfil tem o seu próprio save.", new string[]{" caracteres).\nCada perfil tem o seu próprio save.", " characters).\nEach profile has its own save.", " caracteres).\nCada perfil tiene su propio guardado.", " caractères).\nChaque profil a sa propre sauvegarde.", " Zeichen).\nJedes Profil hat seinen eigenen Spielstand.", " caratteri).\nOgni profilo ha il proprio salvataggio."}},
    {"Abrir pasta do save", new string[]{"Abrir pasta do save", "Open save folder", "Abrir carpeta de guardado", "Ouvrir le dossier de sauvegarde", "Speicherordner öffnen", "Apri cartella salvataggi"}},
    {"Backup do save", new string[]{"Backup do save", "Save backup", "Copia del guardado", "Sauvegarde de secours", "Spielstand-Backup", "Backup del salvataggio"}},
    {"Fazer backup", new string[]{"Fazer backup", "Create backup", "Hacer copia", "Créer une copie", "Backup erstellen", "Crea backup"}},
    {"Restaurar backup...", new string[]{"Restaurar backup...", "Restore backup...", "Restaurar copia...", "Restaurer une copie...", "Backup wiederherstellen...", "Ripristina backup..."}},
    {"Opções", new string[]{"Opções", "Options", "Opciones", "Options", "Optionen", "Opzioni"}},
    {"Tela cheia (F11 alterna)", new string[]{"Tela cheia (F11 alterna)", "Fullscreen (F11 toggles)", "Pantalla completa (F11 alterna)", "Plein écran (F11 bascule)", "Vollbild (F11 schaltet um)", "Schermo intero (F11 alterna)"}},
    {"Áudio", new string[]{"Áudio", "Audio", "Audio", "Audio", "Audio", "Audio"}},

    {"Novo perfil", new string[]{"Novo perfil", "New profile", "Nuevo perfil", "Nouveau profil", "Neues Profil", "Nuovo profilo"}},
    {"Nome do perfil (aparece no jogo):", new string[]{"Nome do perfil (aparece no jogo):", "Profile name (shown in the game):", "Nombre del perfil (aparece en el juego):", "Nom du profil (affiché dans le jeu) :", "Profilname (wird im Spiel angezeigt):", "Nome del profilo (appare nel gioco):"}},
    {"Criar", new string[]{"Criar", "Create", "Crear", "Créer", "Erstellen", "Crea"}},
    {"Cancelar", new string[]{"Cancelar", "Cancel", "Cancelar", "Annuler", "Abbrechen", "Annulla"}},
    {"Informe um nome válido.", new string[]{"Informe um nome válido.", "Enter a valid name.", "Introduzca un nombre válido.", "Saisissez un nom valide.", "Geben Sie einen gültigen Namen ein.", "Inserisci un nome valido."}},
    {"O nome é longo demais para aparecer no jogo (máximo ", new string[]{"O nome é longo demais para aparecer no jogo (máximo ", "The name is too long to show in the game (maximum ", "El nombre es demasiado largo para mostrarse en el juego (máximo ", "Le nom est trop long pour s'afficher dans le jeu (maximum ", "Der Name ist zu lang für die Anzeige im Spiel (maximal ", "Il nome è troppo lungo per essere mostrato nel gioco (massimo "}},
    {" caracteres).", new string[]{" caracteres).", " characters).", " caracteres).", " caractères).", " Zeichen).", " caratteri)."}},
    {"Perfil criado: ", new string[]{"Perfil criado: ", "Profile created: ", "Perfil creado: ", "Profil créé : ", "Profil erstellt: ", "Profilo creato: "}},

    {"Controle (gamepad)", new string[]{"Controle (gamepad)", "Controller (gamepad)", "Mando (gamepad)", "Manette (gamepad)", "Controller (Gamepad)", "Controller (gamepad)"}},
    {"Ativar suporte (XInput / DirectInput)", new string[]{"Ativar suporte (XInput / DirectInput)", "Enable support (XInput / DirectInput)", "Activar compatibilidad (XInput / DirectInput)", "Activer la prise en charge (XInput / DirectInput)", "Unterstützung aktivieren (XInput / DirectInput)", "Abilita supporto (XInput / DirectInput)"}},
    {"Zona morta:", new string[]{"Zona morta:", "Dead zone:", "Zona muerta:", "Zone morte :", "Totzone:", "Zona morta:"}},
    {"Teclado e mouse (emulam um controle)", new string[]{"Teclado e mouse (emulam um controle)", "Keyboard and mouse (emulate a controller)", "Teclado y ratón (emulan un mando)", "Clavier et souris (émulent une manette)", "Tastatur und Maus (emulieren einen Controller)", "Tastiera e mouse (emulano un controller)"}},
    {"Ativar teclado e mouse", new string[]{"Ativar teclado e mouse", "Enable keyboard and mouse", "Activar teclado y ratón", "Activer clavier et souris", "Tastatur und Maus aktivieren", "Abilita tastiera e mouse"}},
    {"Ação", new string[]{"Ação", "Action", "Acción", "Action", "Aktion", "Azione"}},
    {"Tecla 1", new string[]{"Tecla 1", "Key 1", "Tecla 1", "Touche 1", "Taste 1", "Tasto 1"}},
    {"Tecla 2", new string[]{"Tecla 2", "Key 2", "Tecla 2", "Touche 2", "Taste 2", "Tasto 2"}},
    {"Botão", new string[]{"Botão", "Button", "Botón", "Bouton", "Taste", "Pulsante"}},
    {"Clique na caixa e pressione a tecla; botão direito/do meio, roda ou duplo clique (Mouse1) também valem. Del limpa.", new string[]{"Clique na caixa e pressione a tecla; botão direito/do meio, roda ou duplo clique (Mouse1) também valem. Del limpa.", "Click the box and press a key; right/middle button, wheel or double-click (Mouse1) also work. Del clears.", "Haga clic en la casilla y pulse una tecla; también valen el botón derecho/central, la rueda o el doble clic (Mouse1). Supr borra.", "Cliquez sur la case et appuyez sur une touche ; bouton droit/central, molette ou double-clic (Mouse1) fonctionnent aussi. Suppr efface.", "Feld anklicken und Taste drücken; rechte/mittlere Maustaste, Mausrad oder Doppelklick (Mouse1) gehen auch. Entf löscht.", "Fai clic nella casella e premi un tasto; vanno bene anche tasto destro/centrale, rotella o doppio clic (Mouse1). Canc cancella."}},
    {"Padrão", new string[]{"Padrão", "Default", "Predeterminado", "Par défaut", "Standard", "Predefinito"}},
    {"Menus: mouse clica. Em partida, aperte a tecla de alternar (Tab): o mouse vira mira (cursor em cruz) e não toca nos botões da tela. Pausa volta ao modo menu.", new string[]{"Menus: mouse clica. Em partida, aperte a tecla de alternar (Tab): o mouse vira mira (cursor em cruz) e não toca nos botões da tela. Pausa volta ao modo menu.", "Menus: the mouse clicks. In a match, press the toggle key (Tab): the mouse becomes the aim (crosshair cursor) and does not touch the on-screen buttons. Pause returns to menu mode.", "Menús: el ratón hace clic. En partida, pulse la tecla de alternar (Tab): el ratón pasa a apuntar (cursor en cruz) y no toca los botones de la pantalla. La pausa vuelve al modo menú.", "Menus : la souris clique. En partie, appuyez sur la touche de bascule (Tab) : la souris sert à viser (curseur en croix) et ne touche pas les boutons à l'écran. La pause revient au mode menu.", "Menüs: Die Maus klickt. Im Spiel die Umschalttaste (Tab) drücken: Die Maus wird zum Zielen (Fadenkreuz) und berührt keine Bildschirmtasten. Pause wechselt zurück in den Menümodus.", "Menu: il mouse clicca. In partita premi il tasto di alternanza (Tab): il mouse diventa la mira (cursore a croce) e non tocca i pulsanti a schermo. La pausa torna alla modalità menu."}},

    {"Janela e resolução", new string[]{"Janela e resolução", "Window and resolution", "Ventana y resolución", "Fenêtre et résolution", "Fenster und Auflösung", "Finestra e risoluzione"}},
    {"Resolução da janela:", new string[]{"Resolução da janela:", "Window resolution:", "Resolución de la ventana:", "Résolution de la fenêtre :", "Fensterauflösung:", "Risoluzione finestra:"}},
    {"Personalizada:", new string[]{"Personalizada:", "Custom:", "Personalizada:", "Personnalisée :", "Benutzerdefiniert:", "Personalizzata:"}},
    {"Tamanho da janela:", new string[]{"Tamanho da janela:", "Window size:", "Tamaño de la ventana:", "Taille de la fenêtre :", "Fenstergröße:", "Dimensione finestra:"}},
    {"% da tela", new string[]{"% da tela", "% of screen", "% de la pantalla", "% de l'écran", "% Bildschirm", "% dello schermo"}},
    {"Renderização", new string[]{"Renderização", "Rendering", "Renderizado", "Rendu", "Darstellung", "Rendering"}},
    {"Proporção da tela:", new string[]{"Proporção da tela:", "Aspect ratio:", "Relación de aspecto:", "Format d'écran :", "Seitenverhältnis:", "Proporzioni:"}},
    {"Qualidade (supersampling):", new string[]{"Qualidade (supersampling):", "Quality (supersampling):", "Calidad (supermuestreo):", "Qualité (supersampling) :", "Qualität (Supersampling):", "Qualità (supersampling):"}},
    {"1x - nativo (mais rápido)", new string[]{"1x - nativo (mais rápido)", "1x - native (fastest)", "1x - nativo (más rápido)", "1x - natif (le plus rapide)", "1x - nativ (am schnellsten)", "1x - nativo (più veloce)"}},
    {"2x (recomendado)", new string[]{"2x (recomendado)", "2x (recommended)", "2x (recomendado)", "2x (recommandé)", "2x (empfohlen)", "2x (consigliato)"}},
    {"4x (pesado)", new string[]{"4x (pesado)", "4x (heavy)", "4x (pesado)", "4x (lourd)", "4x (aufwendig)", "4x (pesante)"}},
    {"Filtro de imagem:", new string[]{"Filtro de imagem:", "Image filter:", "Filtro de imagen:", "Filtre d'image :", "Bildfilter:", "Filtro immagine:"}},
    {"Suave (linear)", new string[]{"Suave (linear)", "Smooth (linear)", "Suave (lineal)", "Doux (linéaire)", "Weich (linear)", "Morbido (lineare)"}},
    {"Pixelado (nearest)", new string[]{"Pixelado (nearest)", "Pixelated (nearest)", "Pixelado (nearest)", "Pixellisé (nearest)", "Pixelig (nearest)", "Pixelato (nearest)"}},
    {"Outros", new string[]{"Outros", "Other", "Otros", "Autres", "Sonstiges", "Altro"}},
    {"Limite de FPS:", new string[]{"Limite de FPS:", "FPS limit:", "Límite de FPS:", "Limite de FPS :", "FPS-Limit:", "Limite FPS:"}},
    {"60 (original)", new string[]{"60 (original)", "60 (original)", "60 (original)", "60 (original)", "60 (Original)", "60 (originale)"}},
    {"Sem limite", new string[]{"Sem limite", "Unlimited", "Sin límite", "Illimité", "Unbegrenzt", "Senza limite"}},
    {"Diagnóstico (perf_log.txt)", new string[]{"Diagnóstico (perf_log.txt)", "Diagnostics (perf_log.txt)", "Diagnóstico (perf_log.txt)", "Diagnostic (perf_log.txt)", "Diagnose (perf_log.txt)", "Diagnostica (perf_log.txt)"}},
    {"Acima de 60 altera o passo da lógica (experimental)", new string[]{"Acima de 60 altera o passo da lógica (experimental)", "Above 60 changes the logic step (experimental)", "Por encima de 60 cambia el paso de la lógica (experimental)", "Au-delà de 60, change le pas de la logique (expérimental)", "Über 60 ändert die Logikschrittweite (experimentell)", "Oltre 60 cambia il passo della logica (sperimentale)"}},

    {"Renderização interna: ", new string[]{"Renderização interna: ", "Internal rendering: ", "Renderizado interno: ", "Rendu interne : ", "Interne Darstellung: ", "Rendering interno: "}},
    {"Nada para salvar: o perfil ainda não tem arquivos.", new string[]{"Nada para salvar: o perfil ainda não tem arquivos.", "Nothing to back up: the profile has no files yet.", "Nada que guardar: el perfil aún no tiene archivos.", "Rien à sauvegarder : le profil n'a pas encore de fichiers.", "Nichts zu sichern: Das Profil hat noch keine Dateien.", "Niente da salvare: il profilo non ha ancora file."}},
    {"Backup criado: ", new string[]{"Backup criado: ", "Backup created: ", "Copia creada: ", "Copie créée : ", "Backup erstellt: ", "Backup creato: "}},
    {"Escolha a pasta de backup a restaurar no perfil atual", new string[]{"Escolha a pasta de backup a restaurar no perfil atual", "Choose the backup folder to restore into the current profile", "Elija la carpeta de copia que restaurar en el perfil actual", "Choisissez le dossier de sauvegarde à restaurer dans le profil actuel", "Wählen Sie den Backup-Ordner, der im aktuellen Profil wiederhergestellt werden soll", "Scegli la cartella di backup da ripristinare nel profilo attuale"}},
    {"Substituir o save do perfil '", new string[]{"Substituir o save do perfil '", "Replace the save of profile '", "¿Reemplazar el guardado del perfil '", "Remplacer la sauvegarde du profil '", "Spielstand des Profils '", "Sostituire il salvataggio del profilo '"}},
    {"' por este backup?", new string[]{"' por este backup?", "' with this backup?", "' por esta copia?", "' par cette copie ?", "' durch dieses Backup ersetzen?", "' con questo backup?"}},
    {"Restaurar", new string[]{"Restaurar", "Restore", "Restaurar", "Restaurer", "Wiederherstellen", "Ripristina"}},
    {"Restaurado de: ", new string[]{"Restaurado de: ", "Restored from: ", "Restaurado desde: ", "Restauré depuis : ", "Wiederhergestellt aus: ", "Ripristinato da: "}},

    {"Selecione o IPA do Xenowerk 2.0.7", new string[]{"Selecione o IPA do Xenowerk 2.0.7", "Select the Xenowerk 2.0.7 IPA", "Seleccione el IPA de Xenowerk 2.0.7", "Sélectionnez l'IPA de Xenowerk 2.0.7", "Wählen Sie die IPA von Xenowerk 2.0.7", "Seleziona l'IPA di Xenowerk 2.0.7"}},
    {"IPA (*.ipa)|*.ipa|Todos os arquivos|*.*", new string[]{"IPA (*.ipa)|*.ipa|Todos os arquivos|*.*", "IPA (*.ipa)|*.ipa|All files|*.*", "IPA (*.ipa)|*.ipa|Todos los archivos|*.*", "IPA (*.ipa)|*.ipa|Tous les fichiers|*.*", "IPA (*.ipa)|*.ipa|Alle Dateien|*.*", "IPA (*.ipa)|*.ipa|Tutti i file|*.*"}},
    {"Este arquivo não parece um IPA válido (não há Payload/*.app com Info.plist).", new string[]{"Este arquivo não parece um IPA válido (não há Payload/*.app com Info.plist).", "This file does not look like a valid IPA (no Payload/*.app with Info.plist).", "Este archivo no parece un IPA válido (no hay Payload/*.app con Info.plist).", "Ce fichier ne semble pas être un IPA valide (pas de Payload/*.app avec Info.plist).", "Diese Datei ist keine gültige IPA (kein Payload/*.app mit Info.plist).", "Questo file non sembra un IPA valido (nessun Payload/*.app con Info.plist)."}},
    {"Não consegui confirmar que este IPA é o Xenowerk 2.0.7 (o recompilado só funciona com essa versão). Extrair mesmo assim?", new string[]{"Não consegui confirmar que este IPA é o Xenowerk 2.0.7 (o recompilado só funciona com essa versão). Extrair mesmo assim?", "I could not confirm this IPA is Xenowerk 2.0.7 (the recompiled build only works with that version). Extract anyway?", "No pude confirmar que este IPA es Xenowerk 2.0.7 (la versión recompilada solo funciona con esa versión). ¿Extraer de todos modos?", "Impossible de confirmer que cet IPA est Xenowerk 2.0.7 (la version recompilée ne fonctionne qu'avec celle-ci). Extraire quand même ?", "Ich konnte nicht bestätigen, dass diese IPA Xenowerk 2.0.7 ist (die rekompilierte Version funktioniert nur damit). Trotzdem extrahieren?", "Non sono riuscito a confermare che questo IPA sia Xenowerk 2.0.7 (la versione ricompilata funziona solo con quella). Estrarre comunque?"}},
    {"Já existe um jogo extraído em:\n", new string[]{"Já existe um jogo extraído em:\n", "A game has already been extracted at:\n", "Ya hay un juego extraído en:\n", "Un jeu est déjà extrait dans :\n", "Ein extrahiertes Spiel existiert bereits in:\n", "Esiste già un gioco estratto in:\n"}},
    {"\n\nSubstituir? (os saves em save\\ não são afetados)", new string[]{"\n\nSubstituir? (os saves em save\\ não são afetados)", "\n\nReplace it? (saves in save\\ are not affected)", "\n\n¿Reemplazar? (los guardados en save\\ no se ven afectados)", "\n\nRemplacer ? (les sauvegardes dans save\\ ne sont pas touchées)", "\n\nErsetzen? (Spielstände in save\\ bleiben unberührt)", "\n\nSostituire? (i salvataggi in save\\ non vengono toccati)"}},
    {"Extraindo... ", new string[]{"Extraindo... ", "Extracting... ", "Extrayendo... ", "Extraction... ", "Extrahiere... ", "Estrazione... "}},
    {"Extração concluída, mas o executável 'Xenowerk' não está no IPA. Verifique se é o IPA correto.", new string[]{"Extração concluída, mas o executável 'Xenowerk' não está no IPA. Verifique se é o IPA correto.", "Extraction finished, but the 'Xenowerk' executable is not in the IPA. Check that it is the right IPA.", "Extracción terminada, pero el ejecutable 'Xenowerk' no está en el IPA. Compruebe que es el IPA correcto.", "Extraction terminée, mais l'exécutable 'Xenowerk' n'est pas dans l'IPA. Vérifiez que c'est le bon IPA.", "Extraktion abgeschlossen, aber die ausführbare Datei 'Xenowerk' fehlt in der IPA. Prüfen Sie, ob es die richtige IPA ist.", "Estrazione completata, ma l'eseguibile 'Xenowerk' non è nell'IPA. Controlla che sia l'IPA giusto."}},
    {"Jogo extraído em:\n", new string[]{"Jogo extraído em:\n", "Game extracted to:\n", "Juego extraído en:\n", "Jeu extrait dans :\n", "Spiel extrahiert nach:\n", "Gioco estratto in:\n"}},
    {"Falha ao importar o IPA:\n", new string[]{"Falha ao importar o IPA:\n", "Failed to import the IPA:\n", "Error al importar el IPA:\n", "Échec de l'importation de l'IPA :\n", "IPA-Import fehlgeschlagen:\n", "Importazione dell'IPA non riuscita:\n"}},
    {"Jogo não encontrado. Use \"Importar IPA...\" (o .ipa do Xenowerk 2.0.7) ou \"Pasta...\" (pasta Xenowerk.app já extraída).", new string[]{"Jogo não encontrado. Use \"Importar IPA...\" (o .ipa do Xenowerk 2.0.7) ou \"Pasta...\" (pasta Xenowerk.app já extraída).", "Game not found. Use \"Import IPA...\" (the Xenowerk 2.0.7 .ipa) or \"Folder...\" (an already extracted Xenowerk.app folder).", "Juego no encontrado. Use \"Importar IPA...\" (el .ipa de Xenowerk 2.0.7) o \"Carpeta...\" (carpeta Xenowerk.app ya extraída).", "Jeu introuvable. Utilisez \"Importer l'IPA...\" (l'.ipa de Xenowerk 2.0.7) ou \"Dossier...\" (dossier Xenowerk.app déjà extrait).", "Spiel nicht gefunden. Verwenden Sie \"IPA importieren...\" (die Xenowerk-2.0.7-.ipa) oder \"Ordner...\" (bereits extrahierter Ordner Xenowerk.app).", "Gioco non trovato. Usa \"Importa IPA...\" (l'.ipa di Xenowerk 2.0.7) oppure \"Cartella...\" (cartella Xenowerk.app già estratta)."}},

    /* ----------------------------------- Idioma (pt) / tradução (demais) */
    {"JOGAR", new string[]{"JOGAR", "PLAY", "JUGAR", "JOUER", "SPIELEN", "GIOCA"}},
    {"Idioma do launcher:", new string[]{"Idioma do launcher:", "Launcher language:", "Idioma del launcher:", "Langue du launcher :", "Sprache des Launchers:", "Lingua del launcher:"}},
    {"Idioma do jogo:", new string[]{"Idioma do jogo:", "Game language:", "Idioma del juego:", "Langue du jeu :", "Spielsprache:", "Lingua del gioco:"}},
    {"Automático", new string[]{"Automático", "Automatic", "Automático", "Automatique", "Automatisch", "Automatico"}},
    {"Idiomas", new string[]{"Idiomas", "Languages", "Idiomas", "Langues", "Sprachen", "Lingue"}},
    {"Voltar ao padrão do jogo (o idioma escolhido dentro do jogo prevalece).", new string[]{"Voltar ao padrão do jogo (o idioma escolhido dentro do jogo prevalece).", "Falls back to the game default (a language chosen inside the game takes priority).", "Vuelve al valor del juego (el idioma elegido dentro del juego tiene prioridad).", "Revient au réglage du jeu (la langue choisie dans le jeu a la priorité).", "Zurück zum Spielstandard (eine im Spiel gewählte Sprache hat Vorrang).", "Torna all'impostazione del gioco (la lingua scelta nel gioco ha la priorità)."}},
    {"Verificar atualizações ao abrir", new string[]{"Verificar atualizações ao abrir", "Check for updates on startup", "Buscar actualizaciones al abrir", "Rechercher les mises à jour au démarrage", "Beim Start nach Updates suchen", "Cerca aggiornamenti all'avvio"}},
    {"Atualização disponível", new string[]{"Atualização disponível", "Update available", "Actualización disponible", "Mise à jour disponible", "Update verfügbar", "Aggiornamento disponibile"}},
    {"Nova versão do launcher disponível: ", new string[]{"Nova versão do launcher disponível: ", "New launcher version available: ", "Nueva versión del launcher disponible: ", "Nouvelle version du launcher disponible : ", "Neue Launcher-Version verfügbar: ", "Nuova versione del launcher disponibile: "}},
    {"Sua versão: ", new string[]{"Sua versão: ", "Your version: ", "Su versión: ", "Votre version : ", "Ihre Version: ", "La tua versione: "}},
    {"Não avisar novamente sobre esta versão", new string[]{"Não avisar novamente sobre esta versão", "Do not notify me again about this version", "No avisar de nuevo sobre esta versión", "Ne plus me prévenir pour cette version", "Für diese Version nicht mehr benachrichtigen", "Non avvisare più per questa versione"}},
    {"Abrir página de download", new string[]{"Abrir página de download", "Open download page", "Abrir página de descarga", "Ouvrir la page de téléchargement", "Download-Seite öffnen", "Apri la pagina di download"}},
    {"Mais tarde", new string[]{"Mais tarde", "Later", "Más tarde", "Plus tard", "Später", "Più tardi"}},

    /* ------------------------------------------ Mensagens de progresso/erro */
    {" MB necessários para preparar o jogo).", new string[]{" MB necessários para preparar o jogo).", " MB needed to prepare the game).", " MB necesarios para preparar el juego).", " Mo nécessaires pour préparer le jeu).", " MB nötig, um das Spiel vorzubereiten).", " MB necessari per preparare il gioco)."}},
    {" veio danificado (o SHA-256 não confere). Tente de novo.", new string[]{" veio danificado (o SHA-256 não confere). Tente de novo.", " is damaged (the SHA-256 doesn't match). Try again.", " llegó dañada (el SHA-256 no coincide). Inténtalo de nuevo.", " est endommagé (le SHA-256 ne correspond pas). Réessayez.", " ist beschädigt (SHA-256 stimmt nicht). Versuche es erneut.", " è danneggiato (lo SHA-256 non corrisponde). Riprova."}},
    {"). Verifique a conexão com a internet e tente de novo.", new string[]{"). Verifique a conexão com a internet e tente de novo.", "). Check your internet connection and try again.", "). Revisa tu conexión a internet e inténtalo de nuevo.", "). Vérifiez votre connexion Internet et réessayez.", "). Prüfe deine Internetverbindung und versuche es erneut.", "). Controlla la connessione a internet e riprova."}},
    {"A compilação falhou.", new string[]{"A compilação falhou.", "Compiling failed.", "La compilación falló.", "La compilation a échoué.", "Das Kompilieren ist fehlgeschlagen.", "La compilazione non è riuscita."}},
    {"A extração do jogo falhou: não consegui gravar os arquivos. Verifique o espaço livre no disco.", new string[]{"A extração do jogo falhou: não consegui gravar os arquivos. Verifique o espaço livre no disco.", "Unpacking the game failed: couldn't write the files. Check the free space on the drive.", "La extracción del juego falló: no se pudieron escribir los archivos. Revisa el espacio libre en el disco.", "L'extraction du jeu a échoué : impossible d'écrire les fichiers. Vérifiez l'espace libre sur le disque.", "Das Entpacken des Spiels ist fehlgeschlagen: Die Dateien konnten nicht geschrieben werden. Prüfe den freien Speicherplatz.", "L'estrazione del gioco non è riuscita: impossibile scrivere i file. Controlla lo spazio libero sul disco."}},
    {"A extração do jogo falhou: o IPA parece danificado.", new string[]{"A extração do jogo falhou: o IPA parece danificado.", "Unpacking the game failed: the IPA looks damaged.", "La extracción del juego falló: el IPA parece dañado.", "L'extraction du jeu a échoué : l'IPA semble endommagé.", "Das Entpacken des Spiels ist fehlgeschlagen: Die IPA scheint beschädigt zu sein.", "L'estrazione del gioco non è riuscita: l'IPA sembra danneggiato."}},
    {"A extração do jogo falhou: o IPA usa uma compressão que esta versão não lê.", new string[]{"A extração do jogo falhou: o IPA usa uma compressão que esta versão não lê.", "Unpacking the game failed: the IPA uses a compression this version can't read.", "La extracción del juego falló: el IPA usa una compresión que esta versión no puede leer.", "L'extraction du jeu a échoué : l'IPA utilise une compression que cette version ne sait pas lire.", "Das Entpacken des Spiels ist fehlgeschlagen: Die IPA nutzt eine Komprimierung, die diese Version nicht lesen kann.", "L'estrazione del gioco non è riuscita: l'IPA usa una compressione che questa versione non legge."}},
    {"A geração do xenowerk.exe falhou.", new string[]{"A geração do xenowerk.exe falhou.", "Creating xenowerk.exe failed.", "La creación de xenowerk.exe falló.", "La création de xenowerk.exe a échoué.", "Das Erstellen von xenowerk.exe ist fehlgeschlagen.", "La creazione di xenowerk.exe non è riuscita."}},
    {"A pasta recomp não está ao lado do launcher. Extraia o zip do lançamento inteiro de novo.", new string[]{"A pasta recomp não está ao lado do launcher. Extraia o zip do lançamento inteiro de novo.", "The recomp folder isn't next to the launcher. Extract the whole release zip again.", "La carpeta recomp no está junto al launcher. Vuelve a extraer el zip completo de la versión.", "Le dossier recomp n'est pas à côté du launcher. Extrayez à nouveau tout le zip de la version.", "Der Ordner recomp liegt nicht neben dem Launcher. Entpacke das komplette Release-Zip erneut.", "La cartella recomp non è accanto al launcher. Estrai di nuovo l'intero zip della versione."}},
    {"A preparação falhou: ", new string[]{"A preparação falhou: ", "The setup failed: ", "La preparación falló: ", "La préparation a échoué : ", "Die Vorbereitung ist fehlgeschlagen: ", "La preparazione non è riuscita: "}},
    {"A tradução do código do jogo falhou (código ", new string[]{"A tradução do código do jogo falhou (código ", "Translating the game's code failed (code ", "La traducción del código del juego falló (código ", "La traduction du code du jeu a échoué (code ", "Das Übersetzen des Spielcodes ist fehlgeschlagen (Code ", "La traduzione del codice del gioco non è riuscita (codice "}},
    {"A tradução do código do jogo falhou: algumas funções não puderam ser lidas. Este é o .ipa do Xenowerk 2.0.7?", new string[]{"A tradução do código do jogo falhou: algumas funções não puderam ser lidas. Este é o .ipa do Xenowerk 2.0.7?", "Translating the game's code failed: some functions couldn't be read. Is this the Xenowerk 2.0.7 .ipa?", "La traducción del código del juego falló: algunas funciones no se pudieron leer. ¿Es este el .ipa de Xenowerk 2.0.7?", "La traduction du code du jeu a échoué : certaines fonctions n'ont pas pu être lues. Est-ce bien l'.ipa de Xenowerk 2.0.7 ?", "Das Übersetzen des Spielcodes ist fehlgeschlagen: Einige Funktionen konnten nicht gelesen werden. Ist das die .ipa von Xenowerk 2.0.7?", "La traduzione del codice del gioco non è riuscita: alcune funzioni non sono leggibili. È l'.ipa di Xenowerk 2.0.7?"}},
    {"Baixando ", new string[]{"Baixando ", "Downloading ", "Descargando ", "Téléchargement de ", "Lade herunter: ", "Download di "}},
    {"Cancelado.", new string[]{"Cancelado.", "Cancelled.", "Cancelado.", "Annulé.", "Abgebrochen.", "Annullato."}},
    {"Cancelando...", new string[]{"Cancelando...", "Cancelling...", "Cancelando...", "Annulation...", "Wird abgebrochen...", "Annullamento..."}},
    {"Compilando", new string[]{"Compilando", "Compiling", "Compilando", "Compilation", "Kompiliere", "Compilazione"}},
    {"Escolha o .ipa do Xenowerk 2.0.7.", new string[]{"Escolha o .ipa do Xenowerk 2.0.7.", "Pick your Xenowerk 2.0.7 .ipa file.", "Elige el .ipa de Xenowerk 2.0.7.", "Choisissez l'.ipa de Xenowerk 2.0.7.", "Wähle die .ipa von Xenowerk 2.0.7.", "Scegli l'.ipa di Xenowerk 2.0.7."}},
    {"Espaço livre insuficiente em ", new string[]{"Espaço livre insuficiente em ", "Not enough free space on ", "No hay suficiente espacio libre en ", "Espace libre insuffisant sur ", "Nicht genug freier Speicher auf ", "Spazio libero insufficiente su "}},
    {"Este arquivo não parece um IPA válido. Escolha o .ipa do Xenowerk 2.0.7.", new string[]{"Este arquivo não parece um IPA válido. Escolha o .ipa do Xenowerk 2.0.7.", "This file doesn't look like a valid IPA. Pick your Xenowerk 2.0.7 .ipa file.", "Este archivo no parece un IPA válido. Elige el .ipa de Xenowerk 2.0.7.", "Ce fichier ne semble pas être un IPA valide. Choisissez l'.ipa de Xenowerk 2.0.7.", "Diese Datei scheint keine gültige IPA zu sein. Wähle die .ipa von Xenowerk 2.0.7.", "Questo file non sembra un IPA valido. Scegli l'.ipa di Xenowerk 2.0.7."}},
    {"Extraindo ", new string[]{"Extraindo ", "Unpacking ", "Extrayendo ", "Extraction de ", "Entpacke ", "Estrazione di "}},
    {"Extraindo o jogo do IPA", new string[]{"Extraindo o jogo do IPA", "Unpacking the game from the IPA", "Extrayendo el juego del IPA", "Extraction du jeu depuis l'IPA", "Entpacke das Spiel aus der IPA", "Estrazione del gioco dall'IPA"}},
    {"Extraído: ", new string[]{"Extraído: ", "Unpacked: ", "Extraído: ", "Extrait : ", "Entpackt: ", "Estratto: "}},
    {"Gerando o xenowerk.exe", new string[]{"Gerando o xenowerk.exe", "Creating xenowerk.exe", "Creando xenowerk.exe", "Création de xenowerk.exe", "Erstelle xenowerk.exe", "Creazione di xenowerk.exe"}},
    {"Jogo já preparado", new string[]{"Jogo já preparado", "Game already built", "Juego ya preparado", "Jeu déjà préparé", "Spiel bereits erstellt", "Gioco già preparato"}},
    {"Jogo pronto", new string[]{"Jogo pronto", "Game ready", "Juego listo", "Jeu prêt", "Spiel bereit", "Gioco pronto"}},
    {"Jogo pronto. Aperte JOGAR.", new string[]{"Jogo pronto. Aperte JOGAR.", "Game ready. Press PLAY.", "Juego listo. Pulsa JUGAR.", "Jeu prêt. Appuyez sur JOUER.", "Spiel bereit. Drücke SPIELEN.", "Gioco pronto. Premi GIOCA."}},
    {"Não consegui baixar ", new string[]{"Não consegui baixar ", "Couldn't download ", "No se pudo descargar ", "Impossible de télécharger ", "Download fehlgeschlagen: ", "Impossibile scaricare "}},
    {"Não consegui ler o IPA: ", new string[]{"Não consegui ler o IPA: ", "Couldn't read the IPA: ", "No se pudo leer el IPA: ", "Impossible de lire l'IPA : ", "Die IPA konnte nicht gelesen werden: ", "Impossibile leggere l'IPA: "}},
    {"O compilador não iniciou.", new string[]{"O compilador não iniciou.", "The compiler didn't start.", "El compilador no se inició.", "Le compilateur n'a pas démarré.", "Der Compiler ist nicht gestartet.", "Il compilatore non si è avviato."}},
    {"O código do jogo é traduzido e compilado a partir do seu IPA. Só acontece na primeira vez (e após atualizações); leva alguns minutos.", new string[]{"O código do jogo é traduzido e compilado a partir do seu IPA. Só acontece na primeira vez (e após atualizações); leva alguns minutos.", "The game's code is translated and compiled from your IPA. This only happens the first time (and after updates) and takes a few minutes.", "El código del juego se traduce y compila a partir de tu IPA. Solo ocurre la primera vez (y tras actualizaciones); tarda unos minutos.", "Le code du jeu est traduit et compilé à partir de votre IPA. Cela n'arrive que la première fois (et après les mises à jour) et prend quelques minutes.", "Der Spielcode wird aus deiner IPA übersetzt und kompiliert. Das passiert nur beim ersten Mal (und nach Updates) und dauert ein paar Minuten.", "Il codice del gioco viene tradotto e compilato dal tuo IPA. Succede solo la prima volta (e dopo gli aggiornamenti) e richiede qualche minuto."}},
    {"O download de ", new string[]{"O download de ", "The download of ", "La descarga de ", "Le téléchargement de ", "Der Download von ", "Il download di "}},
    {"O executável Xenowerk do jogo está danificado.", new string[]{"O executável Xenowerk do jogo está danificado.", "The game's Xenowerk binary is damaged.", "El ejecutable Xenowerk del juego está dañado.", "L'exécutable Xenowerk du jeu est endommagé.", "Die Xenowerk-Programmdatei des Spiels ist beschädigt.", "L'eseguibile Xenowerk del gioco è danneggiato."}},
    {"O executável Xenowerk do jogo não foi encontrado. Escolha o .ipa do Xenowerk 2.0.7 de novo.", new string[]{"O executável Xenowerk do jogo não foi encontrado. Escolha o .ipa do Xenowerk 2.0.7 de novo.", "The game's Xenowerk binary wasn't found. Pick your Xenowerk 2.0.7 .ipa again.", "No se encontró el ejecutable Xenowerk del juego. Vuelve a elegir el .ipa de Xenowerk 2.0.7.", "L'exécutable Xenowerk du jeu est introuvable. Choisissez à nouveau l'.ipa de Xenowerk 2.0.7.", "Die Xenowerk-Programmdatei des Spiels wurde nicht gefunden. Wähle die .ipa von Xenowerk 2.0.7 erneut.", "L'eseguibile Xenowerk del gioco non è stato trovato. Scegli di nuovo l'.ipa di Xenowerk 2.0.7."}},
    {"O executável Xenowerk do jogo não é um arquivo Mach-O. Escolha o .ipa do Xenowerk 2.0.7.", new string[]{"O executável Xenowerk do jogo não é um arquivo Mach-O. Escolha o .ipa do Xenowerk 2.0.7.", "The game's Xenowerk binary isn't a Mach-O file. Pick your Xenowerk 2.0.7 .ipa.", "El ejecutable Xenowerk del juego no es un archivo Mach-O. Elige el .ipa de Xenowerk 2.0.7.", "L'exécutable Xenowerk du jeu n'est pas un fichier Mach-O. Choisissez l'.ipa de Xenowerk 2.0.7.", "Die Xenowerk-Programmdatei des Spiels ist keine Mach-O-Datei. Wähle die .ipa von Xenowerk 2.0.7.", "L'eseguibile Xenowerk del gioco non è un file Mach-O. Scegli l'.ipa di Xenowerk 2.0.7."}},
    {"O executável do jogo não tem código armv7. Escolha o .ipa do Xenowerk 2.0.7.", new string[]{"O executável do jogo não tem código armv7. Escolha o .ipa do Xenowerk 2.0.7.", "The game's binary has no armv7 code. Pick your Xenowerk 2.0.7 .ipa.", "El ejecutable del juego no tiene código armv7. Elige el .ipa de Xenowerk 2.0.7.", "L'exécutable du jeu ne contient pas de code armv7. Choisissez l'.ipa de Xenowerk 2.0.7.", "Die Programmdatei des Spiels enthält keinen armv7-Code. Wähle die .ipa von Xenowerk 2.0.7.", "L'eseguibile del gioco non contiene codice armv7. Scegli l'.ipa di Xenowerk 2.0.7."}},
    {"Preparando o compilador (só na primeira vez)", new string[]{"Preparando o compilador (só na primeira vez)", "Preparing the compiler (first time only)", "Preparando el compilador (solo la primera vez)", "Préparation du compilateur (première fois seulement)", "Bereite den Compiler vor (nur beim ersten Mal)", "Preparazione del compilatore (solo la prima volta)"}},
    {"Preparando o jogo", new string[]{"Preparando o jogo", "Preparing the game", "Preparando el juego", "Préparation du jeu", "Spiel wird vorbereitet", "Preparazione del gioco"}},
    {"Traduzindo o código do jogo para C", new string[]{"Traduzindo o código do jogo para C", "Translating the game's code to C", "Traduciendo el código del juego a C", "Traduction du code du jeu en C", "Übersetze den Spielcode nach C", "Traduzione del codice del gioco in C"}}
    };

    /// <summary>
    /// Runs once, before the first use of any static member. C# runs the static field initializers,
    /// including building D, before this body. D is filled through a collection initializer, which
    /// calls Add for each row, so two rows with the same Portuguese key would throw an
    /// ArgumentException while the type is being initialized. That would leave the whole class
    /// unusable, with a TypeInitializationException on every later access. Keys must therefore stay
    /// unique, and identical-looking keys that differ only by a leading or trailing space are
    /// separate rows.
    /// </summary>
    static I18n() {
        // Stays null unless a usable `lang=` line is found; null and empty both send the code on
        // to the OS-culture fallback below.
        string l = null;
        // Any exception from building the path, checking the file or reading it is swallowed, so
        // an unreadable or locked launcher.ini behaves like an absent one. File.ReadAllLines reads
        // the whole file before the loop starts, so a read failure happens before l can be
        // assigned and l stays null.
        try {
            // The file is looked up beside the launcher's own executable (the AppDomain base
            // directory), not in the current working directory, so starting the launcher from
            // another folder still finds it.
            string p = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "launcher.ini");
            // A missing file is the normal first-run case and is not an error; l stays null and
            // the OS language decides.
            if (File.Exists(p)) {
                // Every line is examined and nothing breaks out of the loop, so when the file has
                // several `lang=` lines the last one wins. For example, "lang=fr" followed by
                // "lang=de" leaves l as "de".
                foreach (string ln in File.ReadAllLines(p)) {
                    // The match is case-sensitive and must start at column 0, so "Lang=fr" or "
                    // lang=fr" are ignored. Substring(5) drops exactly the five characters of
                    // "lang=", and Trim removes surrounding whitespace, so "lang= es " yields
                    // "es". The value is not lowercased here; "lang=ES" gives "ES", which the
                    // exact comparison two lines below will not find, so English is used.
                    if (ln.StartsWith("lang=")) l = ln.Substring(5).Trim();
                }
            }
        } catch { }
        // Reached both when no `lang=` line exists and when it is present but empty ("lang=" or
        // "lang=   "), so an empty setting means "follow Windows". TwoLetterISOLanguageName
        // reduces a culture to its language part, so pt-BR and pt-PT both give "pt" and en-GB
        // gives "en". The invariant culture reports "iv", which is not in Codes and ends in
        // English.
        if (string.IsNullOrEmpty(l)) l = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        // Array.IndexOf compares with string equality, which is exact and case-sensitive, so only
        // the six listed codes match. Examples: "it" gives 5 and "pt" gives 0, while "ja", "pt-BR"
        // or "EN" give -1.
        int i = Array.IndexOf(Codes, l);
        // Any code not in Codes becomes index 1, so a Japanese system or a mistyped ini value
        // shows English. Portuguese is only chosen when the ini says exactly "pt" or the OS
        // language is Portuguese. This keeps users of unlisted languages from getting the
        // Portuguese source text as their default.
        Lang = i >= 0 ? i : 1; // sem tradução: usa Inglês; nunca cai no português
    }

    /// Devolve o texto no idioma atual; sem tradução para ele, o próprio português.
    public static string T(string pt) {
        // Filled by TryGetValue only when the key exists; when the lookup is skipped or fails, it
        // is never read.
        string[] a;
        // Lang > 0 is tested first, so for Portuguese the dictionary is not searched at all; its
        // column 0 only repeats the key, so the result would be the same. For any other language,
        // the key must equal a row's Portuguese text exactly, including case, punctuation,
        // trailing spaces and embedded newlines. That is why sentence fragments such as "
        // caracteres)." have their own rows, and callers must pass the same pieces they later join
        // around numbers or names. Example: with Lang = 2, T("Cancelar") returns "Cancelar" from
        // the Spanish column, while T("Jogo") returns "Juego". A null argument is passed on to
        // Dictionary.TryGetValue, which throws ArgumentNullException for null keys; with Lang = 0
        // the same call simply returns null.
        if (Lang > 0 && D.TryGetValue(pt, out a)) return a[Lang];
        // The fallback for both Portuguese and untranslated text. Any string without a row comes
        // back unchanged, so a new Portuguese label shows in Portuguese in every language until a
        // row with all six columns is added. Example: with Lang = 4, T("Texto novo") returns
        // "Texto novo".
        return pt;
    }
}
